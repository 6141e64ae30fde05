// Stand-in for the Android host (Mono.Android): Android, Android.Runtime, Android.Util, Android.Text, Android.Net,
// Android.Telephony, Android.Graphics, Android.Webkit, and namespaces the app only imports.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// This is a plain C# cast that throws InvalidCastException, unlike Xamarin's JavaCast,
        /// which can convert through the Java handle.
        /// </summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject =>
            instance == null ? null : (T)instance;
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        // namespaceURI null matches the attribute name in any namespace.
        string GetAttributeValue(string namespaceURI, string name);
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Print("D", tag, msg);
        public static int Info(string tag, string msg) => Print("I", tag, msg);
        public static int Error(string tag, string msg) => Print("E", tag, msg);

        /// <summary>
        /// This always returns 0, unlike Android's Log, which returns the number of bytes written.
        /// </summary>
        static int Print(string level, string tag, string msg)
        {
            Console.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string text) { this.text = text; }
        public override string ToString() => text;
    }

    public interface IInputFilter : IJavaObject
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text; Start = start; BeforeCount = before; AfterCount = after;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Method
{
    // Only here because the app imports the namespace.
    public interface ITransformationMethod : IJavaObject { }
}

namespace Android.Database
{
    // Only here because the app imports the namespace.
    public interface ICursor : IJavaObject { }
}

namespace Android.Print
{
    // Only here because the app imports the namespace.
    public sealed class PrintManager : Java.Lang.Object { PrintManager() { } }
}

namespace Android.Provider
{
    // Only here because the app imports the namespace.
    public sealed class MediaStore : Java.Lang.Object { MediaStore() { } }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        readonly string uri;
        internal Uri(string uri) { this.uri = uri; }
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteString(uri);
        public override string ToString() => uri;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }
        /// <summary>
        /// The machine name is returned, unlike Android, which returns the device's own identifier.
        /// </summary>
        public string DeviceId => System.Environment.MachineName;
    }
}

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public static class BitmapFactory
    {
        // Reads the size of a PNG or JPEG image; other data cannot be decoded (null, as on a device).
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var d = new ReadOnlySpan<byte>(data, offset, length);
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return new Bitmap(BinaryPrimitives.ReadInt32BigEndian(d.Slice(16)), BinaryPrimitives.ReadInt32BigEndian(d.Slice(20)));
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
                for (var i = 2; i + 9 < d.Length && d[i] == 0xFF; i += 2 + BinaryPrimitives.ReadUInt16BigEndian(d.Slice(i + 2)))
                {
                    var marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Bitmap(BinaryPrimitives.ReadUInt16BigEndian(d.Slice(i + 7)), BinaryPrimitives.ReadUInt16BigEndian(d.Slice(i + 5)));
                }
            return null;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is drawn, and Matrix below ignores its arguments and returns true, unlike
        /// Android.
        /// </summary>
        public Canvas(Bitmap bitmap) { }
        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint) { }
    }

    public class Matrix : Java.Lang.Object
    {
        public bool PostTranslate(float dx, float dy) => true;
        public bool PreScale(float sx, float sy) => true;
    }

    public class Paint : Java.Lang.Object
    {
        public bool FilterBitmap { get; set; }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface() { }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            // The asset is opened only to check that it exists, and no font is loaded from it.
            using (mgr.Open(path)) return new Typeface();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    sealed class ResourceDrawable : Drawable
    {
        internal ResourceDrawable(int id) { Name = ResourceTable.Name("Drawable", id); }
        internal string Name { get; }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    // Only here because the app imports the namespace.
    public abstract class Shape : Java.Lang.Object { }
}

namespace Android.Webkit
{
    // Shows nothing: the page counts as loaded on the next turn of the main loop.
    public class WebView : ViewGroup
    {
        WebViewClient client;
        public WebView(Context context, Android.Util.IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void ClearCache(bool includeDiskFiles) { }

        public void LoadUrl(string url)
        {
            Url = url;
            Console.WriteLine("[WebView] " + url);
            Looper.MainLooper.Post(() => client?.OnPageFinished(this, url));
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }
}
