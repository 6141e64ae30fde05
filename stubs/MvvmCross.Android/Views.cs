// Replacement of MvvmCross (Android part): Android views — the view contract of activities and fragments, the
// activity events through which an activity receives the view model the presenter made for it, dialog fragments.
using System;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public static class MvxActivityViewExtensions
    {
        /// <summary>
        /// Before the activity's OnCreate body runs, its ViewModel is set to the one the presenter started it for;
        /// after it, the view model hears that its view was created.
        /// </summary>
        public static void AddEventListeners(this IMvxEventSourceActivity activity)
        {
            var view = (IMvxAndroidView)activity;
            activity.CreateWillBeCalled += (s, e) =>
            {
                if (view.ViewModel == null && Mvx.IoCProvider.TryResolve(out IMvxViewPresenter presenter)
                    && (presenter as MvxAndroidViewPresenter)?.TakeViewModel(((Activity)activity).Intent) is IMvxViewModel viewModel)
                    view.ViewModel = viewModel;
            };
            activity.CreateCalled += (s, e) => view.ViewModel?.ViewCreated();
            // A destroyed activity no longer follows its view model.
            activity.DestroyCalled += (s, e) => (view.BindingContext as MvxBindingContext)?.ClearAllBindings();
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Base
{
    public interface IMvxEventSourceActivity
    {
        event EventHandler CreateWillBeCalled;
        event EventHandler CreateCalled;
        event EventHandler DestroyCalled;
    }

    public interface IMvxStartActivityForResult
    {
        void MvxInternalStartActivityForResult(Intent intent, int requestCode);
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public interface IMvxFragmentView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>A dialog fragment whose layouts bind to its ViewModel; it inflates with its activity's inflater.</summary>
    public class MvxDialogFragment : DialogFragment, IMvxFragmentView, IMvxLayoutInflaterHolder
    {
        public MvxDialogFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }
    }

    public static class MvxFragmentExtensions
    {
        public static void EnsureBindingContextIsSet(this IMvxFragmentView fragment)
        {
            fragment.BindingContext ??= new MvxAndroidBindingContext(((Fragment)fragment).Activity, fragment as IMvxLayoutInflaterHolder);
        }
    }
}
