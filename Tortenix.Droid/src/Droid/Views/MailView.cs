/*
 * Shows the mail layout, whose fields bind to the view model themselves, and sends its buttons and
 * send action to the view model. The three address buttons share one method and differ only by the
 * UserReturnType value they pass: To, CC or BCC.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// The mail with the report (fields bound in the layout); the To, Cc and Bcc buttons pick addresses, send mails it.
    /// </summary>
    [Activity]
    public class MailView : BaseToolbarActivity<MailViewModel, MailViewModel.MailParameters>
    {
        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<MailView, MailViewModel>();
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
            // Set before the base call, which runs SetToolbar and needs the toolbar from this
            // layout; the buttons below also come from it.
            SetContentView(Resource.Layout.mail_view);
            base.OnViewModelSet();
            FindViewById<Button>(Resource.Id.toButton).Click += (s, e) => ViewModel.OnGetMailAdress(UserReturnType.To);
            FindViewById<Button>(Resource.Id.ccButton).Click += (s, e) => ViewModel.OnGetMailAdress(UserReturnType.CC);
            FindViewById<Button>(Resource.Id.bccButton).Click += (s, e) => ViewModel.OnGetMailAdress(UserReturnType.BCC);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_send, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Send calls SendMail directly rather than a command and reports the item as consumed.
            // Other items, home included, go to the base.
            if (item.ItemId == Resource.Id.action_send)
            {
                ViewModel.SendMail();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
