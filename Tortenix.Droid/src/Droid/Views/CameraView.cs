/*
 * Lists a question's photos as rows and routes the buttons to the camera view model. Binding
 * ViewModel.Pictures to the Pictures property makes the setter draw the list and subscribe to the
 * collection, so later additions or removals redraw it. Each redraw rebuilds all rows, attaching a
 * show handler to each row and a delete handler to its button.
 */
using System.Collections.ObjectModel;
using Android.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Adapters;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// The photos of a question: take or choose one, tap one to show it, delete one with its button.
    /// </summary>
    [Activity]
    public class CameraView : BaseToolbarActivity<CameraViewModel, CameraViewModel.CameraParameter>
    {
        private ObservableCollection<PLAnhang> pictures;

        /// <summary>
        /// The rows follow the collection, to which new photos are added.
        /// </summary>
        public ObservableCollection<PLAnhang> Pictures
        {
            get { return pictures; }
            set
            {
                pictures = value;
                // Every change to the collection rebuilds the whole list.
                if (Pictures != null)
                    Pictures.CollectionChanged += (s, e) => ShowPictures();
                ShowPictures();
            }
        }

        private void ShowPictures()
        {
            var container = FindViewById<LinearLayout>(Resource.Id.listContainer);
            new RowAdapter(this, (IMvxAndroidBindingContext)BindingContext).Fill(container, Pictures, Resource.Layout.item_picture, item => ViewModel.ShowPicture.Execute(item));
            // Fill adds one row per picture in collection order, so child i belongs to
            // Pictures[i].
            for (int i = 0; i < container.ChildCount; i++)
            {
                // Copied to a local so each handler deletes its own picture, not whatever i holds
                // at click time.
                var picture = Pictures[i];
                container.GetChildAt(i).FindViewById<Button>(Resource.Id.deleteButton).Click += (s, e) => ViewModel.DeletePicture.Execute(picture);
            }
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<CameraView, CameraViewModel>();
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
            // The layout is set first because the base call runs SetToolbar, which looks up the
            // toolbar in it. The Pictures binding below also needs listContainer from this layout.
            SetContentView(Resource.Layout.camera_view);
            base.OnViewModelSet();
            FindViewById<Button>(Resource.Id.takePictureButton).Click += (s, e) => ViewModel.TakePicture.Execute();
            FindViewById<Button>(Resource.Id.chosePictureButton).Click += (s, e) => ViewModel.ChosePicture.Execute();
            var set = this.CreateBindingSet<CameraView, CameraViewModel>();
            set.Bind(this).For(v => v.Pictures).To(vm => vm.Pictures);
            set.Apply();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // An empty menu; the home button still reaches BackPressed through the base handler.
            MenuInflater.Inflate(Resource.Menu.empty, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
