// Stand-in for the Android host: starts the app as Android does. The app's data folder is the first argument, else
// $TORTENIX_HOME, else ~/.tortenix (it becomes HOME, so the app's Personal folder is its Documents); then the main
// looper, the app's resources (Resources/, Assets/, AndroidManifest.xml next to this program), the launcher activity
// of the manifest, and the main loop until the app's last activity is gone or the app ends its process.
using System;
using System.IO;
using Android.App;
using Looper = Android.OS.Looper;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var home = Path.GetFullPath(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TORTENIX_HOME")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tortenix"));
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Start();
        }

        // Apart from Main, so that nothing of the app is touched before HOME is set.
        static void Start()
        {
            Looper.PrepareMainLooper();
            Application.RegisterResources(typeof(Tortenix.Droid.Resource), AppContext.BaseDirectory);
            var app = new Application();
            app.StartActivity(app.PackageManager.GetLaunchIntentForPackage(app.PackageName));
            Looper.Loop();
        }
    }
}
