using System;
using System.Collections;
using Android.Content;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Tortenix.Droid.Adapters
{
    /// <summary>
    /// Fills a container with one row per item, each made from the item template and bound to its item; a tap on a
    /// row hands its item to clicked.
    /// </summary>
    public class RowAdapter : MvxAdapter
    {
        public RowAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

        public void Fill(ViewGroup container, IEnumerable items, int templateId, Action<object> clicked = null)
        {
            ItemsSource = items;
            container.RemoveAllViews();
            foreach (var item in items ?? Array.Empty<object>())
            {
                var row = GetBindableView(null, item, container, templateId);
                if (clicked != null)
                    row.Click += (s, e) => clicked(item);
                container.AddView(row);
            }
        }
    }
}
