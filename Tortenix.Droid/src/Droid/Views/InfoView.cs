/*
 * Shows an information screen with a bound toolbar title, the view_info layout and an empty
 * options menu, and calls the view model's OnClose when the activity is destroyed. SendLog shares
 * a file through a system chooser. It wraps the path in a FileProvider content URI and grants the
 * receiving app read access to it.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Views;
namespace Tortenix.Droid.Views;

[Activity]
public class InfoView : BaseToolbarActivity<InfoViewModel, object>
{
    public override void SetToolbar()
    {
        Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

        if (Toolbar is not null)
        {
            var set = this.CreateBindingSet<InfoView, InfoViewModel>();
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
        SetContentView(Resource.Layout.view_info);

        base.OnViewModelSet();
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.empty, menu);

        base.OnCreateOptionsMenu(menu);
        return true;
    }

    protected override void OnDestroy()
    {
        // The view model is told to close before the base class tears down the activity.
        ViewModel.OnClose();

        base.OnDestroy();
    }

    public void SendLog(string filePath, string filename)
    {
        try
        {
            var file = new Java.IO.File($"{filePath}/{filename}");
            // The authority is the package name plus ".fileprovider"; any exception here or below,
            // such as a file outside the provider's paths, reaches the empty catch and nothing is
            // shared.
            var uri = FileProvider.GetUriForFile(Android.App.Application.Context,
                Android.App.Application.Context.PackageName + ".fileprovider", file);
            var emailIntent = new Intent();
            // SetFlags replaces the whole flag set, so after these two calls only NewTask remains;
            // AddFlags below adds the read grant on top.
            emailIntent.SetFlags(ActivityFlags.ClearTop);
            emailIntent.SetFlags(ActivityFlags.NewTask);
            emailIntent.SetAction(Intent.ActionSend);
            // The wildcard type lets any app that accepts ACTION_SEND appear in the chooser.
            emailIntent.SetType("*/*");
            emailIntent.PutExtra(Intent.ExtraStream, uri);
            emailIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            var choose = Intent.CreateChooser(emailIntent, filename);
            // The chooser is started from the application context rather than an activity, which
            // Android only allows with NewTask set.
            choose.SetFlags(ActivityFlags.ClearTop);
            choose.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(choose);
        }
        catch (Exception)
        {
        }
    }
}
