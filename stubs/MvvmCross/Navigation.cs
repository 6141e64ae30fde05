// Replacement of MvvmCross (MvvmCross.Navigation, MvvmCross.Presenters): navigation through IoC and a view presenter.
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation.EventArguments
{
    public interface IMvxNavigateEventArgs
    {
    }

    /// <summary>
    /// Carries no data here, unlike MvvmCross, whose navigate event arguments give the view model
    /// that was navigated to.
    /// </summary>
    internal sealed class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>Shows and closes the views of view models; registered in IoC by the host.</summary>
    public interface IMvxViewPresenter
    {
        Task Show(MvxViewModelRequest request);

        Task Close(IMvxViewModel viewModel);

        Task ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        event EventHandler<IMvxNavigateEventArgs> AfterNavigate;

        Task Navigate<TViewModel>(object presentationBundle = null) where TViewModel : class, IMvxViewModel;

        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : class, IMvxViewModel<TParameter>;

        Task Close(IMvxViewModel viewModel);

        Task ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>Builds view models through IoC, prepares them and hands them to the registered IMvxViewPresenter (if any).</summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public event EventHandler<IMvxNavigateEventArgs> AfterNavigate;

        /// <summary>The presentation bundle is not used (callers pass null).</summary>
        public Task Navigate<TViewModel>(object presentationBundle = null) where TViewModel : class, IMvxViewModel
        {
            return Show(Create<TViewModel>());
        }

        public Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : class, IMvxViewModel<TParameter>
        {
            var viewModel = Create<TViewModel>();
            viewModel.Prepare(param);
            return Show(viewModel);
        }

        public Task Close(IMvxViewModel viewModel)
        {
            return Presenter?.Close(viewModel) ?? Task.CompletedTask;
        }

        public Task ChangePresentation(MvxPresentationHint hint)
        {
            return Presenter?.ChangePresentation(hint) ?? Task.CompletedTask;
        }

        private static IMvxViewPresenter Presenter => Mvx.IoCProvider.TryResolve(out IMvxViewPresenter presenter) ? presenter : null;

        private static TViewModel Create<TViewModel>() where TViewModel : class, IMvxViewModel
        {
            // The view model is resolved from IoC, so its type must be resolvable there; the
            // MvvmCross navigation service instead builds view models through its view model
            // loader, which constructs them by type.
            var viewModel = Mvx.IoCProvider.Resolve<TViewModel>();
            viewModel.Prepare();
            return viewModel;
        }

        private async Task Show(IMvxViewModel viewModel)
        {
            var presenter = Presenter;
            if (presenter != null)
            {
                await presenter.Show(new MvxViewModelRequest(viewModel));
            }
            AfterNavigate?.Invoke(this, new MvxNavigateEventArgs());
        }
    }
}
