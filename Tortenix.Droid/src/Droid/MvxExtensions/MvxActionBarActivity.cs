/*
 * Base activity that lets an AppCompat action-bar activity act as an MvvmCross view. It owns a
 * binding context, exposes the view model as that context's data context, and inflates layouts
 * through the binding inflater so that bindings declared in layout XML are applied. Assigning
 * ViewModel stores it and then calls the OnViewModelSet hook, where subclasses inflate their
 * content.
 */
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Base;
using MvvmCross.ViewModels;

namespace Tortenix.Droid.MvxExtensions
{
    public abstract class MvxActionBarActivity
       : MvxActionBarEventSourceActivity
           , IMvxAndroidView
           , IMvxLayoutInflaterHolder
           , IMvxStartActivityForResult
    {
        protected MvxActionBarActivity()
        { 
            BindingContext = new MvxBindingContext();
            // The Android binding context receives this activity as both the context and the
            // layout-inflater holder; this assignment replaces the one above.
            BindingContext = new MvxAndroidBindingContext(this, this);
            MvxActivityViewExtensions.AddEventListeners(this);
        }
        
        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            // Returns null when the data context is not an IMvxViewModel.
            get { return DataContext as IMvxViewModel; }
            set
            {
                DataContext = value;
                // Runs after the assignment, so overrides already see the new view model.
                OnViewModelSet();
            }
        }

        public void MvxInternalStartActivityForResult(Intent intent, int requestCode)
        {
            StartActivityForResult(intent, requestCode);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public override void SetContentView(int layoutResId)
        {
            var view = MvvmCross.Platforms.Android.Binding.BindingContext.MvxBindingContextOwnerExtensions.BindingInflate(this, layoutResId, null, true);
            SetContentView(view);
        }

        protected virtual void OnViewModelSet()
        {
        }
    }
}
