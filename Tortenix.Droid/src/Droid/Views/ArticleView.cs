/*
 * Android activity for editing one article whose fields come from the bound view model. Binding
 * sets Fields, and CreateFields then builds one row per field in a container, plus a check button
 * after the "Nummer" field. A toolbar menu item starts a ZXing barcode scan after the camera
 * permission is checked or requested through Xamarin.Essentials, and a scanned text is passed to
 * the view model. Field labels and contents are written to the instance-state bundle and copied
 * back onto the view model on restore, after which the bindings are applied again.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Adapters;
using Tortenix.Droid.Parcelabel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ZXing;
using ZXing.Mobile;

namespace Tortenix.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ArticleView : BaseToolbarActivity<ArticleViewModel, ArticleParameter>
    {
        const int CameraRequestScan = 1784;
        /// <summary>
        /// Request code matched in OnRequestPermissionsResult, where a granted result restarts
        /// scan().
        /// </summary>
        const int CameraRequestScanNew = 1;
        /// <summary>
        /// Bundle keys: the field count goes under fieldCountKey and each field under the prefix
        /// plus its index, e.g. "article_0", "article_1" for two fields.
        /// </summary>
        const string fieldCountKey = "fields_count";
        const string fieldPrefix = "article_";

        LinearLayout fieldContainer;
        /// <summary>
        /// Set once CreateFields has run with a container present; after that the Fields setter
        /// never rebuilds rows, even if a new list is bound.
        /// </summary>
        bool fieldsCreated;
        IMenuItem scanMenuItem = null;
        private bool instanceStatedSaved = false;
        /// <summary>
        /// Static, so it is shared by every instance of this activity for the life of the process;
        /// it records that the first Denied status already led to a system request.
        /// </summary>
        static int CountPermissionRequest = 0;

        /// <summary>
        /// Blocks a second scan while one is in progress; scan() clears it on every exit path.
        /// </summary>
        bool isScanning = false;

        List<ArticleFieldViewModel> fields;
        public List<ArticleFieldViewModel> Fields
        {
            get => fields;
            // Called by the binding; rows are built only for a non-null, non-empty list and only
            // the first time.
            set
            {
                fields = value;
                if (fields != null && fields.Count > 0 && !fieldsCreated)
                {
                    CreateFields();
                }
            }
        }

        bool newArticle;
        public bool NewArticle
        {
            get => newArticle;
            // The visibility update reads ViewModel.NewArticle rather than this backing field.
            set
            {
                newArticle = value;
                SetScaneMenuItemVisibility();
            }
        }

        /// <summary>
        /// Binds the toolbar title to NavigationBarTitle and enables the up button, but only when
        /// the layout contains a toolbar.
        /// </summary>
        public override void SetToolbar()
        {
            Toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<ArticleView, ArticleViewModel>();
                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);
                set.Apply();
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        /// <summary>
        /// If fieldContainer is still null nothing is built and fieldsCreated stays false, so the
        /// next non-empty Fields assignment tries again. The container is cleared first, then each
        /// field gets a view from list_field_article, bound to that field through the adapter.
        /// </summary>
        void CreateFields()
        {
            if (fieldContainer != null)
            {
                ArticleAdapter adapter = new ArticleAdapter(this, (MvvmCross.Platforms.Android.Binding.BindingContext.IMvxAndroidBindingContext)BindingContext);
                fieldContainer.RemoveAllViews();
                var layoutInflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
                foreach (ArticleFieldViewModel field in fields)
                {
                    View v = adapter.GetBindableViewFromAdapter(field, Resource.Layout.list_field_article);
                    fieldContainer.AddView(v);
                    // Only a field whose TableField is "Nummer" gets the extra button, placed
                    // right after its row and running CheckArticleNumber.
                    if (field.Model.TableField == "Nummer")
                    {
                        Button button = new Button(BaseContext);
                        button.Text = ViewModel.CheckArticleButtonText;
                        button.Click += (sender, args) =>
                        {
                            ViewModel.CheckArticleNumber.Execute();
                        };

                        // Width and margin are raw pixel values: 450 px wide, match-parent height,
                        // 20 px left margin.
                        var parms = new LinearLayout.LayoutParams(450, LinearLayout.LayoutParams.MatchParent);
                        parms.LeftMargin = 20;
                        button.LayoutParameters = parms;
                        fieldContainer.AddView(button);
                    }
                }
                fieldsCreated = true;
            }

        }

        /// <summary>
        /// The content view and container lookup must come before the bindings, because applying
        /// them sets Fields from the view model, and CreateFields needs fieldContainer. While
        /// instanceStatedSaved is true the bindings are skipped here.
        /// </summary>
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.activity_article);
            fieldContainer = FindViewById<LinearLayout>(Resource.Id.articleFieldContainer);
            base.OnViewModelSet();
            if (!instanceStatedSaved)
            {
                var set = this.CreateBindingSet<ArticleView, ArticleViewModel>();
                set.Bind(this).For(v => v.Fields).To(vm => vm.Fields);
                set.Bind(this).For(v => v.NewArticle).To(vm => vm.NewArticle);
                set.Apply();
            }
        }

        private void OnCheckArticleNumberClick(object sender, EventArgs args)
        {
            ViewModel.CheckArticleNumber.Execute();
        }

        /// <summary>
        /// Keeps the scan item so later NewArticle changes can update its visibility, then applies
        /// the current state at once.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            CompatDelegate.MenuInflater.Inflate(Resource.Menu.toolbar_scanner, menu);
            scanMenuItem = menu.FindItem(Resource.Id.scan_barcode);
            SetScaneMenuItemVisibility();
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Does nothing until the menu exists. The item is visible only when NewArticle is true and
        /// Scanable is true; otherwise it is hidden.
        /// </summary>
        private void SetScaneMenuItemVisibility()
        {
            if (scanMenuItem != null)
            {
                if (ViewModel.NewArticle)
                    scanMenuItem.SetVisible(ViewModel.Scanable);
                else
                    scanMenuItem.SetVisible(false);
            }
        }

        /// <summary>
        /// For each field a parcelable holding its label and content is stored, together with the
        /// field count. Nothing field-related is written when ViewModel or Fields is null.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            instanceStatedSaved = true;
            if (ViewModel != null && ViewModel.Fields != null)
            {
                for (int i = 0; i < ViewModel.Fields.Count; i++)
                {
                    ArticleFieldViewModel field = ViewModel.Fields[i];
                    outState.PutInt(fieldCountKey, ViewModel.Fields.Count);
                    outState.PutParcelable(fieldPrefix + i, new Tortenix.Droid.Parcelabel.ArticleField(field.Label, field.Content));
                }
            }
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Values are copied back only when the saved count equals the current field count. For
        /// example, 3 saved and 3 present are copied by index, but 3 saved against 4 present leaves
        /// the view model unchanged.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            int fieldCount = savedInstanceState.GetInt(fieldCountKey);
            if (ViewModel != null && ViewModel.Fields.Count == fieldCount)
            {
                for (int i = 0; i < fieldCount; i++)
                {
                    ArticleFieldViewModel field = ViewModel.Fields[i];
                    Tortenix.Droid.Parcelabel.ArticleField outField = savedInstanceState.GetParcelable(fieldPrefix + i) as Tortenix.Droid.Parcelabel.ArticleField;
                    field.Content = outField.Content;
                    field.Label = outField.Label;
                }
            }
            // Bindings are applied here whether or not the values were copied.
            var set = this.CreateBindingSet<ArticleView, ArticleViewModel>();
            set.Bind(this).For(v => v.Fields).To(vm => vm.Fields);
            set.Bind(this).For(v => v.NewArticle).To(vm => vm.NewArticle);
            set.Apply();
        }

        /// <summary>
        /// Home does nothing extra; scan_barcode starts scan(). Both cases continue to base.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    break;
                case Resource.Id.scan_barcode:
                    scan();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// async void, so any failure is handled only by the catch below. Every early return clears
        /// isScanning so the menu item can start a new scan.
        /// </summary>
        async void scan()
        {
            try
            {
                if (!isScanning)
                {
                    // CameraOpened stays true through the permission checks and is cleared only
                    // after Scan returns.
                    Core.Utils.Settings.AppSettings.CameraOpened = true;
                    this.isScanning = true;
                    ViewModel.ShowViewModelCalled = true;  //kamera reopen durch OnResume verhindern
                    // The scanner is initialised with the Application before a scanner instance is
                    // created.
                    ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

                    MobileBarcodeScanner scanner = new MobileBarcodeScanner();

                    scanner.UseCustomOverlay = false;
                    scanner.TopText = "";
                    scanner.BottomText = "";

                    // ConfigureAwait(true) resumes on the captured context, so the code after the
                    // await, which touches the view model and UI, runs where it started.
                    var status = await Permissions.CheckStatusAsync<Permissions.Camera>().ConfigureAwait(true);

                    // Restricted means the permission cannot be granted, so a message is shown and
                    // the scan stops.
                    if (status == PermissionStatus.Restricted)
                    {
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().ShowMessageBox(ViewModel.CameraPermissionMissingText);
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Benutzer hat eingeschränkten Benutzeracount und kann keine Kameraberechtigungen vergeben / PermissionStatus.Restricted");
                        this.isScanning = false;
                        return;
                    }

                    if (status != PermissionStatus.Granted)
                    {
                        // Disabled is only logged; no message is shown.
                        if (status == PermissionStatus.Disabled)
                        {
                            Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Kamera nicht vorhanden / PermissionStatus.Disabled");
                            this.isScanning = false;
                            return;
                        }

                        // Only the first Denied in the process falls through to a new request. For
                        // example, on the first tap the counter goes from 0 to 1 and the dialog
                        // appears; on a later tap with Denied the counter is 1, so only the
                        // message is shown.
                        if (status == PermissionStatus.Denied)
                        {
                            if (CountPermissionRequest != 0)
                            {
                                Mvx.IoCProvider.Resolve<IExceptionHandler>().ShowMessageBox(ViewModel.CameraPermissionMissingText);
                                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Benutzer hat versucht den Scanner mit verweigerten Kameraberechtigungen zu verwenden / PermissionStatus.Denied");
                                this.isScanning = false;
                                return;
                            }
                            else
                            {
                                CountPermissionRequest++;
                            }
                        }

                        // Reached for statuses such as Unknown and for the first Denied; any
                        // non-granted answer ends the scan with a message.
                        status = await Permissions.RequestAsync<Permissions.Camera>().ConfigureAwait(true);
                        if (status != Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            Mvx.IoCProvider.Resolve<IExceptionHandler>().ShowMessageBox(ViewModel.CameraPermissionMissingText);
                            Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Benutzer hat versucht den Scanner mit verweigerten Kameraberechtigungen zu verwenden / PermissionStatus.Denied");
                            this.isScanning = false;
                            return;
                        }
                    }

                    // A null result clears Barcode. Otherwise Barcode is set before ScanArticle
                    // runs, so the command sees the scanned text.
                    var result = await scanner.Scan();

                    Core.Utils.Settings.AppSettings.CameraOpened = false;
                    if (result == null)
                    {
                        ViewModel.Barcode = string.Empty;
                    }
                    else
                    {
                        ViewModel.Barcode = result.Text;
                        ViewModel.ScanArticle.Execute();
                    }
                    this.isScanning = false;
                }
            }
            catch (Exception ex)
            {
                // The inner exception is logged when one exists, otherwise the exception itself.
                this.isScanning = false;
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Absturz scan()", (ex.InnerException ?? ex).ToString());
                return;
            }
        }

        /// <summary>
        /// Releases the stored menu item reference before the activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            if (scanMenuItem != null)
            {
                scanMenuItem.Dispose();
                scanMenuItem = null;
            }
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Runs SaveArticle only when bSaveArticle is true; this override does nothing else on
            // back press.
            if (ViewModel.bSaveArticle == true)
            {
                ViewModel.SaveArticle.Execute();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Results are passed to Xamarin.Essentials first, so a pending RequestAsync in scan()
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                // Only this request code is handled: a grant clears isScanning and starts scan()
                // again, while any other result shows the missing-permission message.
                case CameraRequestScanNew:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            this.isScanning = false;
                            scan();
                        }
                        else
                        {
                            Mvx.IoCProvider.Resolve<IExceptionHandler>().ShowMessageBox(ViewModel.CameraPermissionMissingText);
                            Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Kameraberechtigung wurde beim Versuch den Scanner zu verwenden verweigert");
                            this.isScanning = false;
                        }
                    }
                    break;
            }
        }
    }
}
