// Stand-in for the Android host (Mono.Android): Android.App — the application, activities with their lifecycle
// run on the main loop (Android.OS.Looper), dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Runs activities as plain objects on the main Looper. Launch adds each new activity to a
    /// static stack, pauses the previous top and calls the lifecycle callbacks directly, and
    /// Destroy removes an activity and resumes the next one down. Nothing is drawn on screen, and
    /// once the stack is empty the main loop is quit. Started intents and granted permissions are
    /// kept in static collections.
    /// </summary>
    public class Application : ContextWrapper
    {
        static Application current;
        public Application() : base(null) { current = this; }
        public static Context Context => Current;
        internal static Application Current => current ?? new Application();

        // Host hooks: the app's Resource class and the folder holding Resources/, Assets/ and AndroidManifest.xml.
        public static void RegisterResources(Type resourceClass, string appDir = null) =>
            ResourceTable.Register(resourceClass, appDir ?? AppContext.BaseDirectory);

        public static string DataDir { get; set; } = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        public static IReadOnlyList<Activity> Activities => Activity.Stack;
        public static List<Intent> StartedIntents { get; } = new List<Intent>();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    public class Activity : ContextWrapper
    {
        enum State { Initial, Created, Started, Resumed, Destroyed }
        internal static readonly List<Activity> Stack = new List<Activity>();
        State state;
        LayoutInflater inflater;
        View content;
        IMenu menu;
        bool backDown;

        public Activity() : base(null) { }

        public Intent Intent { get; set; }
        public Application Application => Application.Current;
        public string Title { get; set; }
        public bool IsFinishing { get; private set; }
        public LayoutInflater LayoutInflater => inflater ??= new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public IMenu OptionsMenu => menu;

        public override Java.Lang.Object GetSystemService(string name) =>
            name == LayoutInflaterService ? LayoutInflater : base.GetSystemService(name);

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view) => content = view;
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }

        // The user grants every permission asked for.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            foreach (var p in permissions) GrantedPermissions.Add(p);
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
        }

        /// <summary>
        /// The request code is ignored and no result ever comes back to this activity, unlike
        /// Android, which returns the started activity's result to its caller.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.MainLooper.Post(() => Destroy(true));
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // Back key: down starts tracking, up presses back.
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            backDown = keyCode == Keycode.Back;
            return backDown;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down) return OnKeyDown(e.KeyCode, e);
            if (e.KeyCode != Keycode.Back || !backDown) return false;
            backDown = false;
            OnBackPressed();
            return true;
        }

        // Host hook: the user taps an item of the options menu (or the toolbar's home button).
        public bool SelectMenuItem(int itemId)
        {
            var item = menu?.FindItem(itemId) as MenuItem ?? (itemId == Android.Resource.Id.Home ? new MenuItem(itemId) : null);
            if (item == null || !item.IsVisible) return false;
            if (OnOptionsItemSelected(item)) return true;
            if (item.ActionProvider is AndroidX.AppCompat.Widget.ShareActionProvider share) { share.Perform(); return true; }
            return false;
        }

        internal static void Launch(Intent intent) => Looper.MainLooper.Post(() =>
        {
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                foreach (var a in Stack.AsEnumerable().Reverse().ToArray()) a.Destroy(false);
            else if ((intent.Flags & ActivityFlags.ClearTop) != 0 && Stack.FindLastIndex(a => a.GetType() == intent.ActivityType) is int i && i >= 0)
                foreach (var a in Stack.Skip(i).Reverse().ToArray()) a.Destroy(false);
            var previous = Stack.LastOrDefault();
            if (previous?.state == State.Resumed) { previous.OnPause(); previous.state = State.Started; }
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            activity.BaseContext = Application.Current;
            Stack.Add(activity);
            activity.OnCreate(null);
            activity.state = State.Created;
            if (!activity.IsFinishing) activity.Start(true);
            if (previous?.state == State.Started && Stack.Contains(previous) && Stack.Last() != previous)
            {
                previous.OnStop();
                // The saved bundle is thrown away and OnCreate is always called with null, so
                // state is never restored the way Android restores it when it recreates an
                // activity.
                previous.OnSaveInstanceState(new Bundle());
                previous.state = State.Created;
                // NoHistory is the only ActivityAttribute setting read here. LaunchMode, Theme and
                // the other settings have no effect, unlike Android, where they shape how the
                // activity is launched and shown.
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) previous.Finish();
            }
        });

        void Start(bool first)
        {
            if (!first) OnRestart();
            OnStart();
            if (first) OnPostCreate(null);
            OnResume();
            state = State.Resumed;
            if (menu != null) return;
            menu = new Menu();
            if (OnCreateOptionsMenu(menu)) OnPrepareOptionsMenu(menu);
        }

        void Destroy(bool resumeNext)
        {
            if (state == State.Destroyed) return;
            IsFinishing = true;
            if (state == State.Resumed) { OnPause(); state = State.Started; }
            var wasTop = Stack.LastOrDefault() == this;
            Stack.Remove(this);
            if (resumeNext && wasTop && Stack.LastOrDefault() is Activity next && next.state == State.Created) next.Start(false);
            if (state == State.Started) OnStop();
            OnDestroy();
            state = State.Destroyed;
            if (Stack.Count == 0) Looper.MainLooper.Post(() => { if (Stack.Count == 0) Looper.MainLooper.Quit(); });
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        View content;
        internal Action Dismissed;
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        /// <summary>
        /// The title is ignored, and Show only sets IsShowing without displaying anything, unlike
        /// Android's Dialog.
        /// </summary>
        public void SetTitle(string title) { }
        public void SetContentView(View view) => content = view;
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);
        public void Show() => IsShowing = true;

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Dismissed?.Invoke();
        }
    }
}
