/*
 * Runs and monitors a synchronisation in a landscape screen. Binding IsSyncing to ShowSyncPopUp
 * shows a popup with a progress bar, a status text and a cancel button while a sync runs, and
 * hides it afterwards. A PropertyChanged handler copies status and progress into the popup and
 * dims the sync button when the view model disables buttons. Back during a sync asks for
 * confirmation, and pausing always cancels the sync. A wake lock is set on each resume and
 * released on destroy, along with the view model's close and disposal of the popup objects.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Acr.UserDialogs;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Views;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views;

[Activity(Theme = "@style/Theme.NoActionBar", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Landscape)]
public class SyncView : BaseToolbarActivity<SyncViewModel, object>
{

    private ProgressBar? progress;
    private TextView? progressState;

    private PopupWindow? syncPopUp;
    private View? popUpView;

    private bool showSyncPopUp;
    /// <summary>
    /// Every assignment shows or hides the popup; both helpers check IsShowing first, so repeating
    /// the current value changes nothing.
    /// </summary>
    public bool ShowSyncPopUp
    {
        get => showSyncPopUp;
        set
        {
            showSyncPopUp = value;

            if (showSyncPopUp)
            {
                ShowPopUpSync();
            }
            else
            {
                DismissSyncPopUp();
            }
        }
    }

    public override void SetToolbar()
    {
        Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

        if (Toolbar is not null)
        {
            var set = this.CreateBindingSet<SyncView, SyncViewModel>();
            set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);
            set.Apply();

            SetSupportActionBar(Toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        
        base.SetToolbar();
    }

    protected override void OnViewModelSet()
    {
        SetContentView(Resource.Layout.view_scroll);

        base.OnViewModelSet();

        LayoutInflater inflater = (LayoutInflater)base.GetSystemService(Context.LayoutInflaterService);
        // The popup view has no parent, so its size comes from the WrapContent values given to the
        // PopupWindow.
        popUpView = inflater.Inflate(Resource.Layout.popup_sync, null);
        var cancelButton = popUpView.FindViewById<TextView>(Resource.Id.btn_Cancel);

        // Created before the bindings are applied, so if IsSyncing is already true the
        // ShowSyncPopUp setter finds a popup to show.
        syncPopUp = new PopupWindow(popUpView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        progress = popUpView.FindViewById<ProgressBar>(Resource.Id.simpleProgressBar);
        progressState = popUpView.FindViewById<TextView>(Resource.Id.syncStatus);

        var set = this.CreateBindingSet<SyncView, SyncViewModel>();
        set.Bind(this).For(v => v.ShowSyncPopUp).To(vm => vm.IsSyncing);
        set.Bind(cancelButton).For(v => v.Text).To(vm => vm.SyncPopUpTitle);
        // The button's Click event is bound by name to the view model's CancleSync command.
        set.Bind(cancelButton).For("Click").To(vm => vm.CancleSync);
        set.Apply();
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.empty, menu);

        return base.OnCreateOptionsMenu(menu);
    }

    private void ShowPopUpSync()
    {
        if (syncPopUp != null && !syncPopUp.IsShowing)
        {
            // The show call is posted to the UI thread, so the setter also works when the binding
            // fires from another thread.
            RunOnUiThread(() =>
            {
                // Centred over the sync_layout view with zero offsets.
                syncPopUp.ShowAtLocation(FindViewById<LinearLayout>(Resource.Id.sync_layout),
                    GravityFlags.Center, 0, 0);
            });

        }
    }

    private void DismissSyncPopUp()
    {
        if (syncPopUp != null && syncPopUp.IsShowing)
        {
            RunOnUiThread(() =>
            {
                syncPopUp.Dismiss();
            });
        }
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The bar is refreshed only when SyncStatus changes while the popup is showing; a change
        // to SyncProgress alone leaves the bar at its last value until the next status change.
        if (e.PropertyName.Equals(nameof(ViewModel.SyncStatus)) &&
            syncPopUp != null && syncPopUp.IsShowing)
        {
            RunOnUiThread(() =>
            {
                progressState.Text = ViewModel.SyncStatus;
                progress.Progress = ViewModel.SyncProgress;
            });
        }

        if (e.PropertyName.Equals(nameof(ViewModel.ButtonsEnabled)))
        {
            var btnSync = FindViewById<Button>(Resource.Id.syncButton);
            // Only the look changes: ButtonsEnabled false gives alpha 0.5 and true gives 1.0; the
            // button's enabled state is not touched here.
            btnSync.Alpha = ViewModel.ButtonsEnabled ? 1.0f : 0.5f;
        }
    }

    public override void OnBackPressed()
    {
        if (ViewModel.IsSyncing)
        {
            // The dialog is awaited on a pool thread so OnBackPressed returns at once; the default
            // back handling is skipped either way.
            Task.Run(async () =>
            {
                var negative = await UserDialogs.Instance.ConfirmAsync(
                    ViewModel.SyncCancleQuestionText, 
                    ViewModel.SyncCancleQuestionTitle,
                    ViewModel.YesText,
                    ViewModel.NoText);
                // True when the YesText button is chosen, which cancels the sync but leaves the
                // activity open.
                if (negative)
                    ViewModel.CancelSynchronisation();
            });
            return;
        }

        base.OnBackPressed();
    }

    protected override void OnPause()
    {
        // Leaving the foreground hides the popup and ends any running sync, so a sync never
        // continues while the screen is paused.
        DismissSyncPopUp();

        if (ViewModel.IsSyncing)
        {
            ViewModel.CancelSynchronisation();
        }
        base.OnPause();
    }
    protected override void OnResume()
    {
        SetWakeLock();
        base.OnResume();
    }

    protected override void OnDestroy()
    {
        ReleaseWakeLock();
        ViewModel.OnClose();

        // Each native wrapper is disposed and its field cleared before the base teardown; a null
        // field means it was never created or was already released.
        if (progress != null)
        {
            progress.Dispose();
            progress = null;
        }
        if (progressState != null)
        {
            progressState.Dispose();
            progressState = null;
        }
        if (popUpView != null)
        {
            popUpView.Dispose();
            popUpView = null;
        }
        if (syncPopUp != null)
        {
            syncPopUp.Dispose();
            syncPopUp = null;
        }
        
        base.OnDestroy();
    }
}
