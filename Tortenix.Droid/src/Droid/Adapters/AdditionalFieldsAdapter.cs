using Android.Content;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Tortenix.Droid.Adapters
{
    /// <summary>
    /// Makes the view of one additional field from an item template, bound to the field's view model.
    /// </summary>
    public class AdditionalFieldsAdapter : MvxAdapter
    {
        public AdditionalFieldsAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

        public View GetBindableViewFromAdapter(object dataContext, int templateId) => GetBindableView(null, dataContext, null, templateId);
    }
}
