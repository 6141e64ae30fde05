// Stand-in for the Android host (Mono.Android): Java.Lang, Java.IO, Java.Interop, Java.Util.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Disposing releases nothing here, unlike Mono.Android, which frees the Java peer's
        /// handle.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence : IJavaObject { }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }

        public bool Mkdirs()
        {
            if (System.IO.Directory.Exists(AbsolutePath)) return false;
            // Where the directory cannot be made this throws, while Java's mkdirs returns false.
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.Util
{
    // Only here because the app imports the namespace.
    public sealed class UUID : Java.Lang.Object { UUID() { } }
}
