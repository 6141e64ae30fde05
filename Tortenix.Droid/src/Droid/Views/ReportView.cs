/*
 * Displays a report in a WebView through the Google Docs viewer, passing the view model's report
 * URL as an escaped query parameter, with a loading dialog that closes when the page finishes
 * loading. The menu shares the local PDF copy through a ShareActionProvider, and its mail item
 * calls the view model. SetWebView rebuilds the WebView from scratch when the view model is set,
 * on restore, and on resume if the container is empty. The container is empty after a share target
 * is chosen, because that handler removes the view. Errors are collected in a TaskResult field,
 * handed to the resolved IExceptionHandler, and then replaced.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using AndroidX.AppCompat.Widget;

using Tortenix.Core.ViewModels;

using Java.IO;

using MvvmCross.Binding.BindingContext;
using MvvmCross;
using System;
using Acr.UserDialogs;
using Tortenix.Droid.Services;
using Tortenix.Core.Services.Interfaces;
using Java.Lang;
using AndroidX.Core.View;
using AndroidX.AppCompat.App;
using Tortenix.Core.ApplicationObjects;

using static Tortenix.Core.Utils.Enums;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using ShareActionProvider = AndroidX.AppCompat.Widget.ShareActionProvider;

namespace Tortenix.Droid.Views
{
    [Android.App.Activity]
    public class ReportView : BaseToolbarActivity<ReportViewModel, ReportViewModelParameters>
    {
        /// <summary>
        /// Webview
        /// </summary>
        private WebView webView;

        /// <summary>
        /// Container which holds the webview
        /// </summary>
        private FrameLayout webViewContainer;

        /// <summary>
        /// Holds the error of the current operation; it is replaced after each handling so the same
        /// error is not reported again.
        /// </summary>
        TaskResult<bool> taskResult = new TaskResult<bool>();

        /// <summary>
        /// Forwards all options unchanged to the exception handler, then starts a fresh result.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, System.Action okClicked = null, System.Action cancelClicked = null , bool rethrowException=false)
        {
            var exceptionService = Mvx.IoCProvider.Resolve<IExceptionHandler>();
            exceptionService.TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked , rethrowException);
            taskResult = new TaskResult<bool>();
        }


        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<ReportView, ReportViewModel>();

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
            SetContentView(Resource.Layout.report_view);

            base.OnViewModelSet();

            webViewContainer = FindViewById<FrameLayout>(Resource.Id.web_view_container);
            
            SetWebView();
        }

        private void SetWebView()
        {
            // Removes any earlier WebView so the container holds only the new one.
            webViewContainer.RemoveAllViews();

            webView = new WebView(this);
            var settings = webView.Settings;
            // Fills the whole container in both directions.
            webView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            settings.JavaScriptEnabled = true;
            settings.AllowFileAccessFromFileURLs = true;
            settings.AllowUniversalAccessFromFileURLs = true;
            settings.SetSupportZoom(true);
            
            var webClient = new CustomWebViewClient();
            // The client's PageLoaded event is what closes the loading dialog opened below.
            webClient.PageLoaded += WebClient_PageLoaded;
            webView.SetWebViewClient(webClient);
            UserDialogs.Instance.ShowLoading(ViewModel?.LoadingCaption);
            webView.LoadUrl(@"https://docs.google.com/gview?embedded=true&chrome=false&ui=2&url=" + System.Uri.EscapeDataString(ViewModel.ReportWebUrl ?? string.Empty));
            webViewContainer.AddView(webView);
        }



        private void WebClient_PageLoaded(object sender, System.EventArgs e)
        {
            try
            {
                // If hiding the dialog fails, the Java exception is recorded as a WebView error
                // and reported at once.
                UserDialogs.Instance.HideLoading();
            }
            catch(Java.Lang.Exception exc)
            {
                taskResult.SetError(ErrorCode.WebView, exc);
                TaskResultHandling();
            }
        }

        protected override void OnPause()
        {
            // ClearCache(true) also deletes disk-cached files each time the activity leaves the
            // foreground.
            webView.ClearCache(true);
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rebuilds only when the container was emptied, for example by the share handler, and
            // skips the case where OnViewModelSet has not yet created the container.
            if (webViewContainer != null && webViewContainer.ChildCount == 0)
            {
                SetWebView();
            }
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            // Creates a new WebView before the base class restores state.
            SetWebView();
            base.OnRestoreInstanceState(savedInstanceState);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            MenuInflater.Inflate(Resource.Menu.report_menu, menu);
            
            var shareItem = menu.FindItem(Resource.Id.action_share);

            // A new provider is made each time the menu is created, and its share intent reflects
            // ReportLocalPath at that moment.
            var provider = new ShareActionProvider(this);

            var intent = CreateShareIntent();

            MenuItemCompat.SetActionProvider(
                    shareItem, provider);

            provider.SetShareIntent(intent);

            // Fires when the user picks an app from the provider's list.
            provider.ShareTargetSelected += ShareProvider_ShareTargetSelected;

            base.OnCreateOptionsMenu(menu);
            return true;
        }

        /// <summary>
        /// The mail item hands the report to the mail screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_mail)
                ViewModel.OpenMail();
            return base.OnOptionsItemSelected(item);
        }

        private void ShareProvider_ShareTargetSelected(object sender, ShareActionProvider.ShareTargetSelectedEventArgs e)
        {
            // Drops the viewer when sharing begins; OnResume finds the container empty and loads
            // it again when the user returns.
            webView.ClearCache(true);
            webViewContainer.RemoveAllViews();
        }

        /// <summary>
        /// Uses ACTION_SEND with the local PDF as a content URI of this package's FileProvider, so
        /// the chosen app gets the local copy rather than the web view.
        /// </summary>
        private Intent CreateShareIntent()
        {
            var intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            Java.IO.File fi = new Java.IO.File(ViewModel.ReportLocalPath);
            if (fi != null)
            {
                // Requires a FileProvider registered under the package name plus ".fileprovider";
                // GetUriForFile throws if its configured paths do not cover the file.
                var doc_uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", fi);

                intent.SetAction(Intent.ActionSend);
                intent.SetType("application/pdf");
                intent.PutExtra(Intent.ExtraStream, doc_uri);
                // Lets the receiving app read the content URI without storage permission.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }

            return intent;
        }


        protected override void OnDestroy()
        {
            // The container and the WebView are disposed and nulled so later null checks, such as
            // the one in OnResume, skip them.
            if (webViewContainer != null)
            {
                webViewContainer.Dispose();
                webViewContainer = null;
            }

            if (webView!= null)
            {
                webView.Dispose();
                webView = null;
            }
            
            base.OnDestroy();
        }


    }
}
