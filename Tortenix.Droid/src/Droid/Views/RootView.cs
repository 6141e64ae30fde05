/*
 * Root checklist screen that combines a navigation drawer, a toolbar bound to the view model's
 * title, and an options menu driven by the checklist model. Because the model can arrive after the
 * activity is built, CreateList runs either at once or on ModelCreated; it subscribes to
 * ReportCreated and the search box and binds NavigationBarMenuItems. The menu items are mapped by
 * option type when the options menu is created, and UpdateNavigationBarMenu is called from both
 * that path and the NavigationBarMenuItems setter, so items are updated whichever side is ready
 * second. Menu selections go to checklist commands, a finished report opens in a PDF viewer, and a
 * wake lock is held from resume to pause.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Core.View;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Tortenix.Core;
using Tortenix.Core.Models;
using Tortenix.Core.Services;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Controls;
using Tortenix.Droid.Views;
using Java.IO;
using System.IO;
using static Tortenix.Core.Utils.Enums;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.UI;
using Android.Print;
using AndroidX.AppCompat.App;
using Android.OS;
using MvvmCross.ViewModels;
using AndroidX.Core.Content;
using AndroidX.AppCompat.Graphics.Drawable;
using Android.Graphics;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// Корневой вид приложения 
    /// </summary>
    [Activity(ClearTaskOnLaunch = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class RootView : BaseToolbarActivity<RootViewModel, object>
    {
        #region Fields
        private DrawerLayout drawerLayout;
        /// <summary>
        /// Links the drawer to the toolbar's home icon; created in SetToolbar, synced in
        /// OnPostCreate and disposed in OnDestroy.
        /// </summary>
        ActionBarDrawerToggle drawerToggle;
        private bool showMainMenu;
       
        /// <summary>
        /// Maps each menu option type to its inflated menu item; null until OnCreateOptionsMenu,
        /// which keeps UpdateNavigationBarMenu from doing anything before that.
        /// </summary>
        Dictionary<MenuItemModel.OptionType, IMenuItem> OverflowMenuIds;

        /// <summary>
        /// Kept from OnCreateOptionsMenu so UpdateNavigationBarMenu can pass it to
        /// OnPrepareOptionsMenu.
        /// </summary>
        private IMenu menu;
        private SearchView searchView;
        private ObservableCollection<MenuItemModel> navgationBarMenuItems;

      

        #endregion

        #region Properties



        /// <summary>
       /// Отображать выдвижное меню или нет.
       /// </summary>
        public bool ShowMainMenu
        {
            set
            {
                showMainMenu = value;
                // Only hiding acts on the drawer: a false value closes every open drawer, a true
                // value just stores the flag. drawerLayout must already be set by SetToolbar.
                if (!showMainMenu)
                {
                    drawerLayout.CloseDrawers();
                }
         
            }
            get { return showMainMenu; }
        }


        public ObservableCollection<MenuItemModel> NavigationBarMenuItems
        {
            // Assigned by the binding made in CreateList; every new collection is applied to the
            // menu at once.
            set
            {
                navgationBarMenuItems = value;
                UpdateNavigationBarMenu();
            }
            get
            {
                return navgationBarMenuItems;
            }
        }

       

        #endregion

        #region Methods
        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.rootToolbar);
            // The drawer is looked up together with the toolbar because the toggle made below
            // needs both; if the toolbar is missing, drawerToggle stays null.
            drawerLayout= FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<RootView, RootViewModel>();
                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);
                set.Apply();

                SetSupportActionBar(Toolbar);
                drawerToggle = new ActionBarDrawerToggle(this, drawerLayout, Toolbar, Resource.String.open_drawer, Resource.String.close_drawer);
            }

            base.SetToolbar();
        }

        protected override void OnViewModelSet()
        {
            // The layout is set before base.OnViewModelSet so the views that SetToolbar looks up
            // exist.
            SetContentView(Resource.Layout.RootView);
            base.OnViewModelSet();
            // Relies on SetToolbar having already set drawerLayout and drawerToggle.
            drawerLayout.AddDrawerListener(drawerToggle);
            var set = this.CreateBindingSet<RootView, RootViewModel>();
            set.Bind(this).For(v => v.ShowMainMenu).To(vm => vm.ShowMainMenu);

            set.Apply();

            // With no model yet, list setup is postponed to ModelCreated; otherwise it runs now.
            // PropertyChanged is subscribed only after CreateList in both paths.
            if(ViewModel.Model == null)
            {
                ViewModel.ModelCreated += ViewModel_ModelCreated;

            }
            else
            {
                CreateList();

                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
            
        }

        private void ViewModel_ModelCreated(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // Same steps as the branch in OnViewModelSet where the model already existed, so
                // both orders end in the same state.
                CreateList();

                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LanguageChanged"))
            {
                // The flag is only cleared here; no other work is done when the language changes.
                if (ViewModel.LanguageChanged)
                {
                    ViewModel.LanguageChanged = false;
                }
            }
        }

        public override void OnTrimMemory(TrimMemory level)
        {
            if (!AppSettings.CameraOpened)
            {
                // The three Running levels come while the app is still in the foreground, so only
                // the other levels, such as UI hidden or background, mark the app as moved to the
                // background. Nothing is marked while the camera is open.
                if (level != TrimMemory.RunningCritical &&
                                                    level != TrimMemory.RunningLow &&
                                                    level != TrimMemory.RunningModerate)
                {
                    AppSettings.MovedToBrackground = true;
                }
            }
            
            base.OnTrimMemory(level);
        }

        protected override void OnResume()
        {
            // The wake lock is taken on every resume and released on pause and on destroy, so it
            // is only held while the screen is in front.
            SetWakeLock();

            base.OnResume();

        }

        protected override void OnPause()
        {
            ReleaseWakeLock();
            base.OnPause();

        }

        protected override void OnDestroy()
        {
            ReleaseWakeLock();

           
            // PropertyChanged is not unsubscribed here. The overview is shared by the root screens (model cache), so a
            // closed one lets go of its ReportCreated, or the report would open once more per closed screen.
            ViewModel.ModelCreated -= ViewModel_ModelCreated;
            // The model or its checklist view model may never have been created, so the
            // unsubscribe is guarded.
            if (ViewModel.Model?.ChecklistsViewModel != null)
                ViewModel.Model.ChecklistsViewModel.ReportCreated -= ChecklistFragment_ViewModel_ReportCreated;

            // Each drawer object is disposed and set to null; a null check keeps a second pass
            // from disposing it again.
            if(drawerLayout != null)
            {
                drawerLayout.Dispose();
                drawerLayout = null;
            }
            if (drawerToggle != null)
            {
                drawerToggle.Dispose();
                drawerToggle = null;
            }

           

            base.OnDestroy();
        }
        
        /// <summary>
        /// Создание списка
        /// </summary>
        private void CreateList()
        {
            // Without a checklist view model, nothing is subscribed or bound, and the menu and
            // search box stay unlinked.
            if (ViewModel.Model.ChecklistsViewModel != null)
            {
                //без этого после каждого онРесайза добавляется свой подписчик к ViewModel.ReportCreated
                ViewModel.Model.ChecklistsViewModel.ReportCreated -= ChecklistFragment_ViewModel_ReportCreated;
                ViewModel.Model.ChecklistsViewModel.ReportCreated += ChecklistFragment_ViewModel_ReportCreated;

                var set = this.CreateBindingSet<RootView, RootViewModel>();
                // The binding path goes through Model, so the menu follows the checklist view
                // model's items; each change reaches UpdateNavigationBarMenu through the property
                // setter.
                set.Bind(this).For(v => v.NavigationBarMenuItems).To(vm => vm.Model.ChecklistsViewModel.NavigationBarMenuItems);
                set.Apply();
                // The search view exists only if OnCreateOptionsMenu has already run; if not, that
                // method attaches the handler itself once the model is present. Removing before
                // adding keeps one handler in either order.
                if (searchView != null)
                {
                    searchView.QueryTextChange -= SearchView_QueryTextChange;
                    searchView.QueryTextChange += SearchView_QueryTextChange;
                }
             
            }
        }

        /// <summary>
        /// e is the path of the generated PDF. A fresh bool task result is made, given the "viewer
        /// not found" error if the intent is null or StartActivity throws (for example when no app
        /// can show PDFs), and then passed to TaskResultHandling in both cases.
        /// </summary>
        private void ChecklistFragment_ViewModel_ReportCreated(object sender, string e)
        {
                ViewModel.GenerateNewTaskResult<bool>();
                var intent = CreatePdfShareIntent(e);
                if(intent == null)
                {
                    ViewModel.taskResult.SetError(ErrorCode.UNDEFINED, CaptionsManager.Instance.GetText("Dialog_PdfViewerNotFound"), "");
                }
                else
                {
                    try
                    {
                        StartActivity(intent);
                   
                    }
                    catch(Exception)
                    {
                        ViewModel.taskResult.SetError(ErrorCode.UNDEFINED, CaptionsManager.Instance.GetText("Dialog_PdfViewerNotFound"), "");
                    }
                }
                ViewModel.TaskResultHandling(false, true, false, null, null, false);


        }


        /// <summary>
        /// Builds a view intent for the PDF through a content URI. The authority is the app's
        /// package name plus ".fileprovider", so it must match the FileProvider the app declares.
        /// The read-permission flag lets the receiving viewer open the URI.
        /// </summary>
        Intent CreatePdfShareIntent(string pdfPath)
        {
            Intent intent = new Intent();
             var file = new Java.IO.File(pdfPath);
            if (file != null)
            {
                var authority = Android.App.Application.Context.PackageName + ".fileprovider";
                Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context,authority, file);

                intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, "application/pdf");
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
            }

            return intent;
        }

        private void UpdateNavigationBarMenu()
        {
            // Does nothing until both the menu map and the items exist; each of the two callers
            // covers the case where the other came first.
            if(OverflowMenuIds != null)
            {
                if (NavigationBarMenuItems != null)
                {
                    foreach (var item in NavigationBarMenuItems)
                    {
                        // Items whose type has no menu entry, such as types missing from the map
                        // built in OnCreateOptionsMenu, are skipped.
                        if (OverflowMenuIds.ContainsKey(item.Type))
                        {
                            var menuItem = OverflowMenuIds[item.Type];

                            // The history toggle stays visible and keeps its title; only its icon
                            // shows the state. For example, Active true gives off_line_ico and
                            // false gives on_line_ico. For every other type, Active sets
                            // visibility: a SORT item with Active false is hidden.
                            if (item.Type == MenuItemModel.OptionType.SHOW_HISTORY)
                            {
                                if (item.Active)
                                {
                                    menuItem.SetIcon(Resource.Drawable.off_line_ico);

                                }
                                else
                                {
                                    menuItem.SetIcon(Resource.Drawable.on_line_ico);
                                }
                            }
                            else
                            {
                                menuItem.SetVisible(item.Active);
                                menuItem.SetTitle(item.Title);
                            }
                        }
                    }

                    OnPrepareOptionsMenu(menu);
                }
            }
        }
       

        #region options menu
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.actionbar_menu, menu);
            var searchItem = menu.FindItem(Resource.Id.actionSearch);

            // The search field is the action view of the search menu item, cast to the AppCompat
            // SearchView.
            var searchView = MenuItemCompat.GetActionView(searchItem);
            this.searchView = searchView.JavaCast<SearchView>();
            if (this.searchView != null)
            {
                this.searchView.SetIconifiedByDefault(false);
                // The handler reaches through Model, so it is attached only once the model exists;
                // CreateList attaches it later otherwise.
                if (ViewModel.Model != null)
                {
                    this.searchView.QueryTextChange -= SearchView_QueryTextChange;
                    this.searchView.QueryTextChange += SearchView_QueryTextChange;


                }
            }

            // Each option type the view model reports is paired here with the menu resource that
            // shows it; UpdateNavigationBarMenu only updates types listed in this map.
            OverflowMenuIds = new Dictionary<MenuItemModel.OptionType, IMenuItem>
            {

                {MenuItemModel.OptionType.SEND, menu.FindItem(Resource.Id.refresh) },
                {MenuItemModel.OptionType.REPORT, menu.FindItem(Resource.Id.getReport) },
                {MenuItemModel.OptionType.DELETE, menu.FindItem(Resource.Id.deleteChecklist) },
                {MenuItemModel.OptionType.STATE, menu.FindItem(Resource.Id.changeStatus) },
                {MenuItemModel.OptionType.FIELDS, menu.FindItem(Resource.Id.changeAdditional) },
                { MenuItemModel.OptionType.DETAIL, menu.FindItem(Resource.Id.descriptionChecklist) },
                {MenuItemModel.OptionType.LOAD_HISTORY, menu.FindItem(Resource.Id.toggleHistory)},
                {MenuItemModel.OptionType.SHOW_HISTORY, menu.FindItem(Resource.Id.toggleHistoryType) },
                {MenuItemModel.OptionType.SORT, menu.FindItem(Resource.Id.sortList) },
                {MenuItemModel.OptionType.COMMENT, menu.FindItem(Resource.Id.commentLayout) },
                {MenuItemModel.OptionType.SIGNATURE, menu.FindItem(Resource.Id.sign) }

            };
            this.menu = menu;

            // Applies any items already bound before the menu existed.
            UpdateNavigationBarMenu();
            return true;
        }

        private async void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Passes every change of the query text to the checklist view model.
            await ViewModel.Model.ChecklistsViewModel.OnSearchTextChanged(e.NewText);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            // Each menu id runs the matching checklist command, except status and sort, which open
            // picker dialogs first. The base handler runs afterwards for every item, including ids
            // not listed here.
            switch (item.ItemId)
            {
                case Resource.Id.refresh:
                    ViewModel.Model.ChecklistsViewModel.SendChecklistsCommand.Execute();
                    break;
                case Resource.Id.getReport:
                    ViewModel.Model.ChecklistsViewModel.GetReportCommand.Execute();
                    break;
                case Resource.Id.deleteChecklist:
                    ViewModel.Model.ChecklistsViewModel.DeleteChecklistsCommand.Execute();
                    break;
                case Resource.Id.changeStatus:
                    ShowStatusPicker();
                    break;
                case Resource.Id.changeAdditional:
                    ViewModel.Model.ChecklistsViewModel.AdditionalFieldsCommand.Execute();
                    break;
                case Resource.Id.sign:
                    ViewModel.Model.ChecklistsViewModel.SignatureCommand.Execute();
                    break;
                    case Resource.Id.descriptionChecklist:
                    ViewModel.Model.ChecklistsViewModel.DetailCommand.Execute();
                    break;
                case Resource.Id.toggleHistory:
                    ViewModel.Model.ChecklistsViewModel.StartSyncHistoryCommand.Execute();
                    break;
                case Resource.Id.sortList:
                    ShowSortPicker();
                    break;

                case Resource.Id.toggleHistoryType:
                    ViewModel.Model.ChecklistsViewModel.ToggleHistoryCommand.Execute();
                    break;
                case Resource.Id.commentLayout:
                    ViewModel.Model.ChecklistsViewModel.CommentCommand.Execute();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

       

        void ShowStatusPicker()
        {
            // Needs at least one selected checklist; only the first one is edited, and its
            // StatusDialogDismissedCommand gets the result.
            var checklist = ViewModel.Model.ChecklistsViewModel.SelectedChecklists[0];

            var statusPicker = new StringPickerDialogFragmentState("",Resource.Layout.fragment_dialog_picker_statuses, checklist, checklist.StatusDialogDismissedCommand,null, "Ok");
            statusPicker.Show(SupportFragmentManager, "StatusPicker");
        }

        void ShowSortPicker()
        {
            // The checklist view model is the picker's data source, and SortChecklistCommand
            // receives the chosen sort type.
            var SortTypePicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_sort, ViewModel.Model.ChecklistsViewModel, null, ViewModel.Model.ChecklistsViewModel.SortChecklistCommand, "Ok");
            SortTypePicker.Show(SupportFragmentManager, "SortPicker");
        }
        #endregion

        public override void OnBackPressed()
        {
            // Back only closes an open start drawer; base.OnBackPressed is not called, so the
            // activity does not close on back here.
            if (drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                drawerLayout.CloseDrawer(GravityCompat.Start);
            }
        }

        private void CloseDrawer()
        {
            if (drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                drawerLayout.CloseDrawer(GravityCompat.Start);
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // After the activity state is restored, this brings the toolbar's drawer icon in line
            // with whether the drawer is open.
            drawerToggle.SyncState();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // The toggle is told about configuration changes so its icon matches the new
            // configuration.
            drawerToggle.OnConfigurationChanged(newConfig);
        }

        #endregion
    }
}
