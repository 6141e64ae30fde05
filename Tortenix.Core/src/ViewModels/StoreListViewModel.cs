/*
 * Shows the store list, lets the user filter it by search text and, when enabled, orders it by
 * distance from the device. The model task starts in the constructor, and UpdateData copies the
 * model's list into ItemsSource. startStandorterkennung may then replace that list with a
 * distance-sorted copy; on iOS 14 and later it first waits for a location permission decision.
 * Search filters the full model list and applies the same distance-then-number ordering. Picking a
 * store puts a new Pk with that store's ID into the shared checklist creation data and opens the
 * template list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using Xamarin.Essentials;

namespace Tortenix.Core.ViewModels
{
    public class StoreListViewModel : BaseTortenixViewModel<StoreListModel, object>
    {
        private List<StoreViewModel> itemsSource;
        private MvxCommand<StoreViewModel> itemClicked;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// A new source is created only when a fresh location fix is requested, and it is cancelled
        /// at the end of sortListwithLocation.
        /// </summary>
        public CancellationTokenSource cts;

        public string NavigationBarTitle => GetText("StoreListView_NavigationBarTitle");

        public List<StoreViewModel> ItemsSource
        {
            get { return itemsSource; }

            set
            {
                itemsSource = value;
                RaisePropertyChanged(() => ItemsSource);
            }
        }

        public ICommand ItemClicked
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always receive the
                // same command instance.
                itemClicked = itemClicked ?? new MvxCommand<StoreViewModel>(OnItemClicked);
                return itemClicked;
            }
        }

        public StoreListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            LoadingCaption = GetText("StoreListView_Loading");
            // Loading of the store list model begins as soon as the view model is constructed.
            SetCreateModelTask(DataService.CreateStoreListModelAsync(true), true);
        }

        /// <summary>
        /// Distance sorting runs only when the customer setting is "ELVONIA" and the user's SyAnm
        /// record has Standorterkennung set. A missing record is logged and nothing is sorted.
        /// </summary>
        public void startStandorterkennung()
        {
            // Failures while resolving the user or their record are logged with the user's name.
            // sortListwithLocation is async void and has its own handlers, so errors after its
            // first await do not reach this catch.
            try {
                SyAnm userdoku = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyAnmById(Mvx.IoCProvider
                    .Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
                if (userdoku == null)
                {
                  Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("User ist null in StorelistViewModel startStandorterkennung() InitialSyncComplete = " + Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.InitialSyncComplete,"",Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name);
                  return;
                }
                if (AppSettings.Kunde == "ELVONIA" && userdoku.Standorterkennung)
                {
                    sortListwithLocation();
                }
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<IExceptionHandler>()
                    .LogInfo("User ist null in StorelistViewModel startStandorterkennung() InitialSyncComplete = " +
                             Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.InitialSyncComplete, e.Message,
                        Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name);
            }
        }

        private async void sortListwithLocation()
        {
            try
            {
                Location location;
                // Check the iOS Version here on little changed Permission Flow
                // We need to access Major since Version does not contain Revision
                if (DeviceInfo.Version.Major >= 14 && DeviceInfo.Platform == DevicePlatform.iOS)
                    while (true)
                    {
                        // Check first since we can't request every time
                        var status =
                            await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                        // Granted, Disabled and Denied end the loop. Any other status, such as
                        // Unknown or Restricted, leads to another request and check.
                        if (status == PermissionStatus.Granted ||
                            status == PermissionStatus.Disabled ||
                            status == PermissionStatus.Denied) break;

                        // Request Permission and show the new IOS 14 Dialog
                        await this.RequestAsync_Fixed<Permissions.LocationWhenInUse>();
                    }

                // The cached fix is tried first. Only when it is null is a fresh medium-accuracy
                // fix requested, limited to ten seconds, with its token source kept in cts.
                location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                    cts = new CancellationTokenSource();
                    location = await Geolocation.GetLocationAsync(request, cts.Token);
                }

                if (location != null)
                {
                    CalculateFiDistance(location.Latitude, location.Longitude);
                    // Ties on distance are broken by the alphanumeric store number when the option
                    // at position 3 has WertInt 1, and otherwise by the numeric one; a missing
                    // option counts as numeric. The sort works on the list currently shown, which
                    // may already be a search result.
                    if (Mvx.IoCProvider.Resolve<IDatabaseService>()
                            .GetOptionenWebPos("FilialnummerAlphanumerisch", 3)?.WertInt == 1)
                        ItemsSource = itemsSource.OrderBy(entry => entry.Model.distance).ThenBy(entry => entry.Model.Store.NummerAlpha).ToList();
                    else
                        ItemsSource = itemsSource.OrderBy(entry => entry.Model.distance).ThenBy(entry => entry.Model.Store.Nummer).ToList();
                }
                else {
                    // Without a location the list keeps its current order and only an alert is
                    // shown.
                    UserDialogs.Instance.Alert(GetText("StoreListView_ErrorLocation"));
                }
            }

                // Catch one of the following exceptions:
                //   FeatureNotSupportedException
                //   FeatureNotEnabledException
                //   PermissionException
            catch (FeatureNotSupportedException fnsEx)
            {
                // Every caught failure is recorded on taskResult with the same error code and
                // text. Only the disabled-service case also shows an alert.
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, fnsEx, GetText("StoreListView_ErrorLocation"));
            }
            catch (FeatureNotEnabledException fneEx)
            {
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, fneEx, GetText("StoreListView_ErrorLocation"));
                await UserDialogs.Instance.AlertAsync(GetText("StoreListView_ErrorServiceNotEnabled2"));
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, pEx, GetText("StoreListView_ErrorLocation"));
                // Handle permission exception
            }

            catch (Exception ex)
            {
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex, GetText("StoreListView_ErrorLocation"));
                // Unable to get location
            }
            
            // Runs after success and after any caught exception. A token left from a fresh request
            // is cancelled, and one that is already cancelled is left alone.
            if (cts != null && !cts.IsCancellationRequested)
                cts.Cancel();

        }
        
        /// <summary>
        /// Returns the permission status after a request. On iOS 14 and later, the request is
        /// started without being awaited, and the status is polled every 50 ms until it leaves
        /// Unknown; that first other status is returned. Elsewhere, the awaited request result is
        /// returned directly.
        /// </summary>
        public async Task<PermissionStatus> RequestAsync_Fixed<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            // Check the iOS Version here on little changed Permission Flow
            // We need to access Major since Version does not contain Revision
            if (DeviceInfo.Version.Major >= 14 && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Once we open the Permission Popup it will auto select this process
                Permissions.RequestAsync<TPermission>();

                // Since we can't call Request Every time we need to check the Status as soon as
                // our App is focused by IOS. An Delay of 300/350 is still too much, so we call
                // it every 50ms
                
                PermissionStatus status;
                while ((status = await Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
                    await Task.Delay(50);

                return status;
            }

            return await Permissions.RequestAsync<TPermission>();
        }

        public void CalculateFiDistance(double latitude, double longitude)
        {
            foreach (StoreViewModel storeModel in itemsSource){
                // A store with either coordinate exactly 0 gets double.MaxValue, which makes it
                // sort after every located store. For example, a store at latitude 0, longitude 10
                // goes to the end.
                if(storeModel.Model.Store.Latitude!=0&&storeModel.Model.Store.Longitude!=0)
                    storeModel.Model.distance = Location.CalculateDistance(latitude, longitude, (double)storeModel.Model.Store.Latitude, (double)storeModel.Model.Store.Longitude, DistanceUnits.Kilometers);
                else
                    storeModel.Model.distance = double.MaxValue;
            }

        }

        public override void UpdateData()
        {
            // Replaces any distance-sorted or filtered list with the model's full list in its
            // original order.
            ItemsSource = Model.ItemsSource;
        }

        public async Task OnSearchTextChanged(string input)
        {
            // Filtering starts from the full model list rather than the list on screen, so each
            // query is independent of the previous one.
            List<StoreViewModel> filteredItems = await Mvx.IoCProvider.Resolve<ISearchService>()
                .GetItems(input, Model.ItemsSource, Model.SearchKeys, Model.SearchDictionary);
           
            if (Mvx.IoCProvider.Resolve<IDatabaseService>().GetOptionenWebPos("FilialnummerAlphanumerisch", 3)?.WertInt == 1) {
                // Uses the distances stored by the last CalculateFiDistance call. The number
                // tie-break follows the same option as the location sort.
                ItemsSource = filteredItems.OrderBy(entry => entry.Model.distance).ThenBy(entry => entry.Model.Store.NummerAlpha).ToList();
            }
            else
            {
                ItemsSource = filteredItems.OrderBy(entry => entry.Model.distance).ThenBy(entry => entry.Model.Store.Nummer).ToList();
            }
        }

        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        private void OnItemClicked(StoreViewModel item)
        {
            IDataService dataService = Mvx.IoCProvider.Resolve<IDataService>();
            // Any earlier NewPk is replaced. The new record carries only the store ID at this
            // point.
            dataService.CreateChecklistData.NewPk = new Pk();
            dataService.CreateChecklistData.NewPk.IDFi = item.Model.Store.ID;
            _navigationService.Navigate<ChecklistTemplateListViewModel>();
        }
    }
}
