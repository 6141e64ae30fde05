// Stand-in for the Android host (Mono.Android): AndroidX.* — AppCompat activity/toolbar/search, fragments and dialogs,
// drawer, compat helpers.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager fragmentManager;
        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }
        public IList<Fragment> Fragments { get; } = new List<Fragment>();
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public string Tag { get; internal set; }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnDismiss(IDialogInterface dialog) { }

        /// <summary>
        /// Unlike AndroidX, which commits a fragment transaction and builds the dialog later, this
        /// stub adds the fragment and creates and shows the dialog at once.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            Tag = tag;
            manager.Fragments.Add(this);
            var dialog = Dialog = OnCreateDialog(null);
            dialog.Dismissed = () => { manager.Fragments.Remove(this); OnDismiss(dialog); };
            dialog.Show();
        }

        public void Dismiss() => Dialog?.Dismiss();
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        AppCompatDelegate compatDelegate;
        public ActionBar SupportActionBar { get; private set; }
        public AppCompatDelegate Delegate => compatDelegate ??= new AppCompatDelegate(this);
        /// <summary>
        /// The toolbar is ignored and each call makes a new ActionBar, unlike AppCompat, which
        /// makes the given toolbar act as the action bar.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }
        /// <summary>
        /// Both setters do nothing in this stub, while in AppCompat they show the Up arrow and make
        /// the home button clickable.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public class AppCompatDelegate : Java.Lang.Object
    {
        readonly Context context;
        internal AppCompatDelegate(Context context) { this.context = context; }
        public MenuInflater MenuInflater => new MenuInflater(context);
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        // With a toolbar, the toggle puts the navigation button into it: a tap opens the drawer, or closes it when open.
        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            if (toolbar == null) return;
            var navigation = new ImageButton(activity);
            navigation.Click += (s, e) =>
            {
                if (drawerLayout.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) drawerLayout.CloseDrawer(AndroidX.Core.View.GravityCompat.Start);
                else drawerLayout.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
            };
            toolbar.AddView(navigation);
        }

        public void SyncState() { }
        public void OnConfigurationChanged(Configuration newConfig) { }
        public void OnDrawerOpened(View drawerView) { }
        public void OnDrawerClosed(View drawerView) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        public string Title { get; set; }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        public string Query { get; private set; } = "";
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public void SetIconifiedByDefault(bool iconified) { }

        // The user types into the search field.
        public void SetQuery(string query, bool submit)
        {
            // The submit flag is ignored here, while the AppCompat SearchView also submits the
            // query when it is true.
            query ??= "";
            if (query == Query) return;
            Query = query;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }
    }

    // Choosing the menu item that holds it shares its intent (printed like any implicit intent).
    public class ShareActionProvider : AndroidX.Core.View.ActionProvider
    {
        Intent shareIntent;
        public ShareActionProvider(Context context) : base(context) { }
        public event EventHandler<ShareTargetSelectedEventArgs> ShareTargetSelected;
        public void SetShareIntent(Intent shareIntent) => this.shareIntent = shareIntent;

        internal void Perform()
        {
            ShareTargetSelected?.Invoke(this, new ShareTargetSelectedEventArgs(shareIntent));
            Context.StartActivity(shareIntent);
        }

        public class ShareTargetSelectedEventArgs : EventArgs
        {
            public ShareTargetSelectedEventArgs(Intent intent) { Intent = intent; }
            public Intent Intent { get; }
        }
    }

    public class AppCompatEditText : EditText { public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class AppCompatSpinner : Spinner { public AppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class AppCompatCheckBox : CheckBox { public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class AppCompatRadioButton : RadioButton { public AppCompatRadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class AppCompatCheckedTextView : CheckedTextView { public AppCompatCheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    /// <summary>
    /// Derives from EditText, so AutoCompleteTextView members such as Adapter and Threshold are
    /// absent, while the AppCompat class derives from AutoCompleteTextView.
    /// </summary>
    public class AppCompatAutoCompleteTextView : EditText { public AppCompatAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class AppCompatMultiAutoCompleteTextView : EditText { public AppCompatMultiAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    /// <summary>
    /// Derives from ProgressBar, not RatingBar as in AppCompat, so Rating and NumStars are absent.
    /// </summary>
    public class AppCompatRatingBar : ProgressBar { public AppCompatRatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class AppCompatButton : Button { public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { } }
}

namespace AndroidX.AppCompat.Graphics.Drawable
{
    // Only here because the app imports the namespace.
    public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable { DrawerArrowDrawable() { } }
}

namespace AndroidX.Core.View
{
    public abstract class ActionProvider : Java.Lang.Object
    {
        protected ActionProvider(Context context) { Context = context; }
        public Context Context { get; }
    }

    public static class MenuItemCompat
    {
        public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;

        public static IMenuItem SetActionProvider(IMenuItem item, ActionProvider provider)
        {
            ((Android.Views.MenuItem)item).ActionProvider = provider;
            return item;
        }
    }

    public static class GravityCompat
    {
        public const int Start = 8388611;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id) => new ResourceDrawable(id);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Appends the absolute path to the authority, while the AndroidX FileProvider maps the
        /// file through the paths in its XML meta-data.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            new Android.Net.Uri("content://" + authority + file.AbsolutePath);
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        bool open;
        public DrawerLayout(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }

        // The first child is the content; each later one is a drawer, out of sight while the drawers are closed.
        internal override void OnViewAdded(View child)
        {
            if (ChildCount > 1) child.Visibility = open ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);
        /// <summary>
        /// The gravity is ignored because all drawers share one open flag, while AndroidX checks
        /// only the drawer at that gravity.
        /// </summary>
        public bool IsDrawerOpen(int drawerGravity) => open;
        public void OpenDrawer(int gravity) => SetOpen(true);
        public void CloseDrawer(int gravity) => SetOpen(false);
        public void CloseDrawers() => SetOpen(false);

        void SetOpen(bool value)
        {
            if (open == value) return;
            open = value;
            for (int i = 1; i < ChildCount; i++) GetChildAt(i).Visibility = value ? ViewStates.Visible : ViewStates.Invisible;
            foreach (var l in listeners)
                if (value) l.OnDrawerOpened(this);
                else l.OnDrawerClosed(this);
        }

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
