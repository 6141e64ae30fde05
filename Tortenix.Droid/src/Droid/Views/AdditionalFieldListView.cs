/*
 * Shows an editable list of additional fields, built once from the view model's list.
 * OnViewModelSet loads the layout, caches the field container, then binds Fields to the view
 * model's AdditionalFields. The Fields setter calls CreateFields, which inflates one bound item
 * view per field and sets a flag so later lists are only stored. Both the toolbar home button and
 * the hardware back key run the view model's save command before the default handling.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Adapters;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views;

[Activity]
public class AdditionalFieldListView : BaseToolbarActivity<AdditionalFieldListViewModel, AdditionalFieldListViewModelParameters>
{
    private List<AdditionalFieldViewModel>? fields;
    public List<AdditionalFieldViewModel>? Fields
    {
        get => fields;
        set
        {
            fields = value;
            // Null or empty lists are stored but build nothing; after the first build, new lists
            // are stored but the container keeps the views it already has.
            if (fields != null && fields.Count > 0 && !fieldsCreated)
            {
                CreateFields();
            }
        }
    }

    public override void SetToolbar()
    {
        Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

        if (Toolbar is not null)
        {
            var set = this.CreateBindingSet<AdditionalFieldListView, AdditionalFieldListViewModel>();
            set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);
            set.Apply();

            SetSupportActionBar(Toolbar);
            // SetSupportActionBar has just run, so SupportActionBar refers to this toolbar.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }
        
        base.SetToolbar();
    }

    private void CreateFields()
    {
        if (fieldContainer != null)
        {
            // The adapter gets this activity's binding context, cast to the Android type, so each
            // item view is bound to its field view model; RemoveAllViews clears old children
            // before one item_field view per field is added in list order.
            AdditionalFieldsAdapter fieldsAdapter = new AdditionalFieldsAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            fieldContainer.RemoveAllViews();
            foreach (AdditionalFieldViewModel field in fields)
            {
                var view = fieldsAdapter.GetBindableViewFromAdapter(field, Resource.Layout.item_field);
                fieldContainer.AddView(view);
            }

            // Set only when the container existed; with a null container the flag stays false and
            // a later non-empty list retries.
            fieldsCreated = true;
        }
    }


    private bool fieldsCreated = false;
    private LinearLayout? fieldContainer;

    protected override void OnViewModelSet()
    {
        SetContentView(Resource.Layout.view_additional_fields);

        // Looked up before the binding below is applied, because applying it can push
        // AdditionalFields into the Fields setter at once, and CreateFields builds nothing without
        // the container.
        fieldContainer = FindViewById<LinearLayout>(Resource.Id.additionalFieldsContainer);
        base.OnViewModelSet();

        var set = this.CreateBindingSet<AdditionalFieldListView, AdditionalFieldListViewModel>();
        set.Bind(this).For(v => v.Fields).To(vm => vm.AdditionalFields);
        set.Apply();
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        base.OnCreateOptionsMenu(menu);
        MenuInflater.Inflate(Resource.Menu.empty, menu);
        return true;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        var id = item.ItemId;

        if (id == Android.Resource.Id.Home)
        {
            // The save command runs on every up-press, before the base class handles the item.
            ViewModel.SaveFieldsCommand.Execute(null);
        }

        return base.OnOptionsItemSelected(item);
    }

    public override bool OnKeyDown(Keycode keyCode, KeyEvent? e)
    {
        if (keyCode == Keycode.Back)
        {
            // The key event still goes to the base class after saving, so the default back
            // handling follows.
            ViewModel.SaveFieldsCommand.Execute(null);
        }

        return base.OnKeyDown(keyCode, e);
    }
}
