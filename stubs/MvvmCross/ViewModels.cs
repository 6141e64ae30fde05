// Replacement of MvvmCross (MvvmCross.ViewModels): view models, property change, application and app start.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>Raised on the main thread.</summary>
        public void RaisePropertyChanged(string whichProperty)
        {
            // Returns nothing, so a caller can't await the notification; MvvmCross's
            // RaisePropertyChanged returns a Task.
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty)));
        }
    }

    public interface IMvxViewModel
    {
        void Prepare();

        void ViewCreated();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        /// <summary>Called by the navigation service after construction.</summary>
        public virtual void Prepare()
        {
        }

        /// <summary>Called by the view once it is created.</summary>
        public virtual void ViewCreated()
        {
        }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>The app start is built through IoC when first resolved.</summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(() => Mvx.IoCProvider.Resolve<TMvxAppStart>());
        }
    }

    public interface IMvxAppStart
    {
        Task Start(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected readonly IMvxNavigationService NavigationService;

        /// <summary>
        /// The application argument is dropped here, while MvvmCross's MvxAppStart keeps it as
        /// Application.
        /// </summary>
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public Task Start(object hint = null) => NavigateToFirstViewModel(hint);

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public class MvxPresentationHint
    {
    }

    /// <summary>What the navigation service hands to the view presenter.</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(IMvxViewModel viewModelInstance)
        {
            ViewModelInstance = viewModelInstance;
        }

        public Type ViewModelType => ViewModelInstance.GetType();

        public IMvxViewModel ViewModelInstance { get; }
    }
}
