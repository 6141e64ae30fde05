// Replacement of MvvmCross (MvvmCross.Base): main-thread dispatching and DisposeIfDisposable.
using System;

namespace MvvmCross.Base
{
    /// <summary>Registered by the host that owns a main thread.</summary>
    public interface IMvxMainThreadDispatcher
    {
        void RequestMainThreadAction(Action action);
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        /// <summary>Runs the action inline when no dispatcher is registered.</summary>
        protected void InvokeOnMainThread(Action action)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxMainThreadDispatcher dispatcher))
            {
                dispatcher.RequestMainThreadAction(action);
            }
            else
            {
                action();
            }
        }
    }

    public static class MvxDisposableExtensions
    {
        public static void DisposeIfDisposable(this object thing)
        {
            (thing as IDisposable)?.Dispose();
        }
    }
}
