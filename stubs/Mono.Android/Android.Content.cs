// Stand-in for the Android host (Mono.Android): Android.Content (+ .PM, .Res) — contexts, intents, the app's resources
// read from the Resources folder, Assets and AndroidManifest.xml registered with Application.RegisterResources.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;

namespace Android.Content
{
    /// <summary>
    /// Backs contexts, intents and resource lookups with data read from disk. ResourceTable is
    /// filled by Application.RegisterResources; it maps ids of the app's Resource class back to
    /// field names by reflection, then to strings, arrays and layout or menu XML under the
    /// registered folder. Permissions live in one static set shared by every context, and
    /// StartActivity records each intent before launching explicit ones on the main loop.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string TelephonyService = "phone";
        internal static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        public virtual string PackageName => ResourceTable.PackageName;
        public virtual Context ApplicationContext => Application.Context;
        public virtual PackageManager PackageManager => new PackageManager();
        public virtual AssetManager Assets => new AssetManager();
        public virtual Resources Resources => new Resources();
        public string GetString(int resId) => Resources.GetString(resId);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => new LayoutInflater(this),
            TelephonyService => new TelephonyManager(),
            _ => null
        };

        public virtual Permission CheckSelfPermission(string permission) =>
            GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        // Explicit intents start the activity on the main loop; implicit ones (share, view) are printed.
        public virtual void StartActivity(Intent intent)
        {
            Application.StartedIntents.Add(intent);
            if (intent.ActivityType != null) Activity.Launch(intent);
            else Console.WriteLine("[Intent] " + intent);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base) { BaseContext = @base; }
        public Context BaseContext { get; internal set; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public enum TrimMemory { RunningModerate = 5, RunningLow = 10, RunningCritical = 15, UiHidden = 20, Background = 40, Moderate = 60, Complete = 80 }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraStream = "android.intent.extra.STREAM";
        const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The package context is ignored and only the activity type is kept, unlike Android, which
        /// takes its package for the component. That type is what makes StartActivity treat the
        /// intent as explicit.
        /// </summary>
        public Intent(Context packageContext, System.Type type) { ActivityType = type; }

        internal System.Type ActivityType { get; }
        public string Action { get; set; }
        public string Type { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras.PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.Extras.Put(ExtraIntent, target);
            return chooser;
        }

        public override string ToString() =>
            string.Join(" ", new object[] { ActivityType?.FullName, Action, Type, Data, Extras.Get(ExtraStream), Extras.Get(ExtraIntent) }.Where(x => x != null));
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, SensorPortrait = 7 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }

        // The launcher is the activity of AndroidManifest.xml with the LAUNCHER category.
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var type = ResourceTable.LauncherActivity();
            // The packageName argument is ignored, unlike Android, which looks up that package.
            // The activity comes from the registered AndroidManifest.xml, and the result is null
            // when there is no manifest or no activity with the LAUNCHER category.
            return type == null ? null : new Intent(null, type).SetAction("android.intent.action.MAIN").AddFlags(ActivityFlags.NewTask);
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
        /// <summary>
        /// Reads from the Assets folder under the registered directory on the host file system, not
        /// from a packaged app.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(ResourceTable.Dir, "Assets", fileName));
    }

    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        public string GetString(int id) => ResourceTable.GetString(ResourceTable.Name("String", id));
        public string[] GetStringArray(int id) => ResourceTable.GetArray(ResourceTable.Name("Array", id));
        /// <summary>
        /// Throws NotFoundException for an unknown name, where Android returns 0. defPackage is
        /// ignored, and defType is capitalised to find the nested class, so "string" looks in
        /// Resource.String.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Id(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name);

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    // The app's Resource class (nested Id, Layout, Menu, String, Array, Drawable with int fields) and its folder
    // holding Resources/{layout,menu,values}, Assets and AndroidManifest.xml.
    static class ResourceTable
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static Type resourceClass;
        static string dir;
        static XElement manifest;
        static Dictionary<string, string> strings = new Dictionary<string, string>();
        static Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static void Register(Type resource, string appDir)
        {
            resourceClass = resource;
            dir = appDir;
            strings = new Dictionary<string, string>();
            arrays = new Dictionary<string, string[]>();
            var values = Path.Combine(appDir, "Resources", "values");
            if (Directory.Exists(values))
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (e.Name.LocalName == "string") strings[name] = Unescape(e.Value);
                        else if (e.Name.LocalName.EndsWith("array")) arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                    }
            var manifestFile = Path.Combine(appDir, "AndroidManifest.xml");
            manifest = File.Exists(manifestFile) ? XDocument.Load(manifestFile).Root : null;
        }

        internal static string Dir => dir ?? throw new InvalidOperationException("Application.RegisterResources(...) was not called.");

        internal static string PackageName => (string)manifest?.Attribute("package") ?? resourceClass?.Namespace?.ToLowerInvariant() ?? "";

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        static Type Kind(string kind) =>
            (resourceClass ?? throw new InvalidOperationException("Application.RegisterResources(...) was not called.")).GetNestedType(kind)
            ?? throw new Resources.NotFoundException($"{resourceClass.FullName}.{kind} does not exist");

        internal static int Id(string kind, string name) =>
            Kind(kind).GetField(name, BindingFlags.Public | BindingFlags.Static) is FieldInfo f
                ? (int)f.GetValue(null)
                : throw new Resources.NotFoundException($"Resource.{kind}.{name} does not exist");

        internal static string Name(string kind, int id) =>
            Kind(kind).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name
            ?? throw new Resources.NotFoundException($"Resource ID 0x{id:x} is not in Resource.{kind}");

        // Resources/<kind>/<name>.xml of a Resource.Layout or Resource.Menu id.
        internal static XElement Xml(string kind, int id)
        {
            var name = Name(kind, id);
            var folder = Path.Combine(Dir, "Resources", kind.ToLowerInvariant());
            var file = Path.Combine(folder, name + ".xml");
            if (!File.Exists(file) && Directory.Exists(folder))
                file = Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            return file != null && File.Exists(file) ? XDocument.Load(file).Root : throw new Resources.NotFoundException($"Resources/{kind.ToLowerInvariant()}/{name}.xml not found");
        }

        internal static string GetString(string name) =>
            strings.TryGetValue(name, out var s) ? s : throw new Resources.NotFoundException($"String resource {name} not found");

        internal static string[] GetArray(string name) =>
            arrays.TryGetValue(name, out var a) ? a.Select(Text).ToArray() : throw new Resources.NotFoundException($"Array resource {name} not found");

        // "@string/x" -> the string x of Resources/values; anything else as it stands.
        internal static string Text(string value) => value != null && value.StartsWith("@string/") ? GetString(value.Substring(8)) : value;

        // "@+id/x" / "@id/x" -> Resource.Id.x; "@android:id/home" -> Android.Resource.Id.Home.
        internal static int ViewId(string value) => value switch
        {
            null => View.NoId,
            "@android:id/home" => Android.Resource.Id.Home,
            _ => Id("Id", value.Substring(value.IndexOf('/') + 1))
        };

        internal static Type LauncherActivity()
        {
            XNamespace a = AndroidNs;
            var activity = manifest?.Descendants("activity").FirstOrDefault(e => e.Descendants("category").Any(c => (string)c.Attribute(a + "name") == "android.intent.category.LAUNCHER"));
            var name = (string)activity?.Attribute(a + "name");
            return name == null ? null : FindType(name.StartsWith(".") ? PackageName + name : name, typeof(Activity));
        }

        // A class of the loaded app assemblies by its full name or [Register] name, case-insensitive.
        internal static Type FindType(string name, Type baseType)
        {
            if (types.TryGetValue(name, out var found)) return found;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || asm != typeof(View).Assembly && asm.GetReferencedAssemblies().All(r => r.Name != "Mono.Android")) continue;
                Type[] all;
                try { all = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in all)
                    if (baseType.IsAssignableFrom(t) && (string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(t.GetCustomAttribute<RegisterAttribute>()?.Name, name, StringComparison.OrdinalIgnoreCase)))
                        return types[name] = t;
            }
            return null;
        }
    }
}
