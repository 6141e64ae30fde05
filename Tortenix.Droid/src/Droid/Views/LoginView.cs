/*
 * Runs the login screen. It lays out the app title in two parts, starts user validation when the
 * password keyboard's Go action fires, and shows a sync progress popup while the view model
 * reports IsSyncing. The ShowSyncPopUp property is bound to IsSyncing and opens or closes the
 * popup. ViewModel_PropertyChanged copies sync status and progress into the popup and dims the
 * buttons when ButtonsEnabled is false. OnPause releases the wake lock, hides the popup and
 * cancels sync, while OnResume takes a wake lock and reports an incomplete last sync. A second
 * back press cancels sync and passes on to the base.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    [Android.App.Activity(
                   ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
                   WindowSoftInputMode = SoftInput.AdjustResize,
                   Theme = "@style/Theme.NoActionBar")]

    public class LoginView : BaseActivity<LoginViewModel, Object>, TextView.IOnEditorActionListener
    {
        /// <summary>
        /// These four are created in OnViewModelSet, then disposed and set to null in OnDestroy.
        /// </summary>
        private ProgressBar progress;
        private TextView progressState; 
        private PopupWindow syncPopUp;
        private View popUpView;

        /// <summary>
        /// Setting true shows the popup and false hides it. The binding to IsSyncing drives this
        /// setter.
        /// </summary>
        public bool ShowSyncPopUp
        {
            get
            {
                return showSyncPopUp;
            }
            set
            {
                showSyncPopUp = value;
                if (showSyncPopUp)
                    ShowPopUpSync();
                else
                    DismissSyncPopUp();
            }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.Login);
            var typeface = Android.Graphics.Typeface.CreateFromAsset(Assets, "HelveticaNeue_Light.ttf");
            var loginView = FindViewById<TextView>(Resource.Id.textLogin);
            loginView.Typeface = typeface;
            // The app title is split at character 5: the first five characters go to textLogin and
            // the rest to textTortenix, so AppTitle needs at least five characters. For a
            // 12-character title, textTortenix gets characters 5 to 11, a length of 7.
            loginView.SetText(this.ViewModel.AppTitle.ToCharArray(), 0, 5);
            var tortenixView = FindViewById<TextView>(Resource.Id.textTortenix);
            tortenixView.Typeface = typeface;
            tortenixView.SetText(this.ViewModel.AppTitle.ToCharArray(), 5, this.ViewModel.AppTitle.Length - 5);
            //Editor Action Listener to start sync check
            var loginPasswordText = FindViewById<EditText>(Resource.Id.loginPasswordEdit);
            loginPasswordText.SetOnEditorActionListener(this);

            LayoutInflater inflator = (LayoutInflater)this.GetSystemService(Android.Content.Context.LayoutInflaterService);
            // The popup content is inflated without a parent and sized by the WrapContent values
            // given to the PopupWindow.
            popUpView = inflator.Inflate(Resource.Layout.SyncPopUp, null);
            syncPopUp = new PopupWindow(popUpView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            progress = popUpView.FindViewById<ProgressBar>(Resource.Id.progressBarSync);
            progressState = popUpView.FindViewById<TextView>(Resource.Id.progressState);
            // der TextView für den "Abbrechen"-Button
            var popUpCancelButton = popUpView.FindViewById<TextView>(Resource.Id.popUpCancelBtn);

            // Bindungen, welche abhängig vom ShowSyncPopUp-Flag das PopUp anzeigen oder ausblenden
            var set = this.CreateBindingSet<LoginView, LoginViewModel>();
            set.Bind(this).For(v => v.ShowSyncPopUp).To(vm => vm.IsSyncing);
            set.Bind(popUpCancelButton).For(v => v.Text).To(vm => vm.SyncPopUpTitle);
            set.Bind(popUpCancelButton).For("Click").To(vm => vm.CancleSync);
            set.Apply();

            // Upper-casing both strings makes the package-name match ignore case. Each of the two
            // package names sets its own AppSettings.Kunde value, and any other package leaves it
            // unchanged.
            if(this.PackageName.ToUpper() == "com.example.auditmobile.clientone".ToUpper())
            {
                AppSettings.Kunde = "Belnovan";
            }

            if(this.PackageName.ToUpper() == "com.example.auditmobile.clienttwo".ToUpper())
            {
                AppSettings.Kunde = "Metro";
            }

        }

        /// <summary>
        /// Falls das PopUp noch nicht angezeigt wird, wird es angezeigt
        /// </summary>
        private void ShowPopUpSync()
        {
            // The popup is centered over the mainFrame layout with no offset, and the show call
            // runs on the UI thread.
            if (!this.syncPopUp.IsShowing)
            {
                RunOnUiThread(() =>
                {
                    // Float anzeigen
                    syncPopUp.ShowAtLocation(FindViewById<FrameLayout>(Resource.Id.mainFrame), GravityFlags.Center, 0, 0);
                });
            }
        }  

        /// <summary>
        /// Falls das PopUp noch angezeigt wird, wird es ausgeblendet
        /// </summary>
        private void DismissSyncPopUp()
        {
            // The null check covers calls made before the popup is created in OnViewModelSet or
            // after it was disposed in OnDestroy.
            if(this.syncPopUp is object)
            if (syncPopUp.IsShowing)
            {
                RunOnUiThread(() =>
                {
                    // Float ausblenden
                    syncPopUp.Dismiss();
                });
            }
        }

    
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Status and progress are copied only while the popup is visible. Changes that arrive
            // while it is hidden are not shown.
            if (e.PropertyName.Equals(nameof(ViewModel.SyncStatus))
                && syncPopUp is object
                && syncPopUp.IsShowing)
            {
                RunOnUiThread(() =>
                {
                    this.progressState.Text = ViewModel.SyncStatus;
                    this.progress.Progress = ViewModel.SyncProgress;
                    Core.Utils.Trace.Info("Progress" + progress.Progress, "ViewModel_PropertyChanged", 123);
                });
            }
            else if(e.PropertyName.Equals(nameof(this.ViewModel.ButtonsEnabled)))
            {
                var buttonSync = FindViewById<Button>(Resource.Id.buttonSync);
                var loginButton = FindViewById<Button>(Resource.Id.loginButton);
                var buttonAuditList = FindViewById<Button>(Resource.Id.buttonAuditList);

                // Disabled buttons are dimmed to half opacity and enabled ones restored to full.
                // Only their look changes here.
                if (this.ViewModel.ButtonsEnabled)
                {
                    buttonSync.Alpha = 1;
                    loginButton.Alpha = 1;
                    buttonAuditList.Alpha = 1;
                }
                else
                {
                    buttonSync.Alpha = 0.5f;
                    loginButton.Alpha = 0.5f;
                    buttonAuditList.Alpha = 0.5f;
                }
            }
        }
        
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Runtime permission requests exist from API level 23. Older versions grant the
            // permission at install.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                getStoragePermission();
            }

            // A BiometricLogin setting of 1 starts the biometric check as soon as the screen is
            // created.
            if (AppSettings.BiometricLogin == 1)
            {
                this.ViewModel.CheckBiometric();
            }
        }

        private void getStoragePermission()
        {
            string[] PermissionsStorage = { Android.Manifest.Permission.WriteExternalStorage };
            // The request is made only when write access to external storage is not yet granted,
            // and it uses request code 0.
            if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(PermissionsStorage, 0);
                return;
            }
        }

        //Doppelt so lang wie zum vorherigen Android-Build. Dadurch ist mehr Zeit sich von der direkten Parallelität zu lösen
        public override void OnBackPressed()
        {
            // Back needs two presses. The first shows AppClosingDialogText as a long toast and
            // counts it, and the second resets the count, cancels sync and lets the base handle
            // back.
            if (this.numBackButtonPressed >= 1 )
            {
                this.numBackButtonPressed = 0;
                this.ViewModel.CancelSynchronisation();
                base.OnBackPressed();
            }
            else
            {
                this.numBackButtonPressed++;
                Toast.MakeText(this, this.ViewModel.AppClosingDialogText, ToastLength.Long).Show();

            }
        }

        protected override void OnPause()
        {
            this.ReleaseWakeLock();
            this.DismissSyncPopUp();
            this.ViewModel.CancelSynchronisation();
            this.ReInitInsights();
            base.OnPause();
        }

        private void ReInitInsights()
        {
            LocalUser user = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser;
            if (user is object)
            {
                var userToken = new System.Collections.Generic.Dictionary<string, string> {
                  { "LoginName", user.Name },
                  { "ServerAdresse", user.ServerUrl }
                };
            }
        }

        protected override void OnResume()
        {
            // A fresh TaskResult is created first, so TaskResultHandling below reports only errors
            // set during this resume.
            this.ViewModel.GenerateNewTaskResult<bool>();
            this.SetWakeLock();
            // If the last sync did not complete, the user gets SyncCancledText through
            // TaskResultHandling.
            if (!AppSettings.LastSyncCompleted)
            {
                this.ViewModel.taskResult.SetError(Core.Utils.Enums.ErrorCode.ViewSpecificSupport, this.ViewModel.SyncCancledText);
            }
            this.MovedToBackground = false;
            this.ViewModel.TaskResultHandling();
            base.OnResume();
        }

        protected override void OnDestroy()
        {
            // Each Java-backed object is disposed and its field set to null, so later null checks
            // such as the one in DismissSyncPopUp treat it as gone.
            if (this.progress is object)
            {
                this.progress.Dispose();
                this.progress = null;
            }

            if (this.progressState is object)
            {
                this.progressState.Dispose();
                this.progressState = null;
            }
            if (this.popUpView is object)
            {
                popUpView.Dispose();
                this.popUpView = null;
            }

            if (this.syncPopUp is object)
            {
                syncPopUp.Dispose();
                this.syncPopUp = null;
            }
            base.OnDestroy();
        }
        
        public bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            // Only the Go action starts validation, yet true is returned for every action, so the
            // editor's default handling never runs.
            if (actionId == Android.Views.InputMethods.ImeAction.Go)
            {

                this.ViewModel.ValidateUser.Execute();

            }
            return true;
        }

        /// <summary>
        /// Counts back presses toward the two-press exit and goes back to 0 on the second press.
        /// </summary>
        private int numBackButtonPressed = 0;


        /// <summary>
        /// Backing field for ShowSyncPopUp. It starts false, matching a popup that is not shown.
        /// </summary>
        private bool showSyncPopUp = false;
    }
}
