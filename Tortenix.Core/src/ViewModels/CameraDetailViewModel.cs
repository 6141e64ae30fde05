/*
 * Displays a single picture attachment: Prepare loads the detail model for the attachment id
 * passed in, Picture reads from that model, and back navigation closes this view model.
 */
using MvvmCross;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using System;

namespace Tortenix.Core.ViewModels
{
    public class CameraDetailViewModel : BaseTortenixViewModel<CameraDetailModel, CameraDetailViewModel.CameraDetailParameter>
    {
        private PLAnhang picture;
        private readonly IMvxNavigationService _navigationService;

        public PLAnhang Picture
        {
            get => Model.Picture;
            set
            {
                picture = value;
                RaisePropertyChanged(() => Picture);
            }
        }

        public override void Prepare(CameraDetailParameter parameter)
        {
            // The model is looked up by attachment id through the data service resolved from the
            // IoC container.
            Model = Mvx.IoCProvider.Resolve<IDataService>().CreateCameraDetailModel(parameter.IdPlAnhang);
        }

        public CameraDetailViewModel(IMvxNavigationService navigationService) {
            _navigationService = navigationService;
        }
        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            // Base back handling runs first; the navigation service then closes this view model.
            await _navigationService.Close(this);
        }


        public class CameraDetailParameter
        {
            public int IdPlAnhang { get; set; }
        }

    }
}
