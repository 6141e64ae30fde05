// Stand-in for the Android host (Mono.Android): Android.OS — device info, storage folders, bundles, parcels, the main-thread loop.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    /// <summary>
    /// Reports fixed device values, unlike a real device, which reports its own. External storage
    /// is mapped under Application.DataDir. The main thread runs as a queue of actions, bound to
    /// the calling thread by PrepareMainLooper and drained by Loop or RunUntilIdle.
    /// </summary>
    public enum BuildVersionCodes { Kitkat = 19, M = 23, Q = 29 }

    public static class Build
    {
        public static string Manufacturer => "Tortenix";
        public static string Model => "HostStandIn";

        public static class VERSION
        {
            public static string Release => "10";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Path.Combine(Android.App.Application.DataDir, "external", type));
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key) => Get(key) is int i ? i : 0;
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => Get(key) as string;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;
    }

    public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

    public sealed class Parcel : Java.Lang.Object
    {
        readonly Queue<string> strings = new Queue<string>();
        internal Parcel() { }
        public void WriteString(string val) => strings.Enqueue(val);
        public string ReadString() => strings.Count > 0 ? strings.Dequeue() : null;
    }

    public interface IParcelable : IJavaObject
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    // The main-thread message queue. The host binds it with PrepareMainLooper() and pumps it with Loop()
    // (returns after Quit(), which happens by itself when the last activity is destroyed) or RunUntilIdle().
    public sealed class Looper : Java.Lang.Object
    {
        readonly Queue<Action> queue = new Queue<Action>();
        bool quit;
        Thread owner;
        Looper() { }

        public static Looper MainLooper { get; } = new Looper();
        internal bool IsCurrentThread => owner == Thread.CurrentThread;
        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        public static void PrepareMainLooper()
        {
            lock (MainLooper.queue) { MainLooper.owner = Thread.CurrentThread; MainLooper.quit = false; }
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
        }

        public static void Loop()
        {
            var looper = MyLooper() ?? throw new InvalidOperationException("Looper.PrepareMainLooper() was not called on this thread.");
            while (looper.Next(true) is Action action) action();
        }

        public int RunUntilIdle()
        {
            var count = 0;
            for (; Next(false) is Action action; count++) action();
            return count;
        }

        /// <summary>
        /// Unlike Android, where quitting the main looper throws, this one can be quit, and
        /// Activity does so once its last activity is destroyed.
        /// </summary>
        public void Quit() { lock (queue) { quit = true; Monitor.PulseAll(queue); } }

        internal void Post(Action action) { lock (queue) { queue.Enqueue(action); Monitor.PulseAll(queue); } }

        Action Next(bool wait)
        {
            lock (queue)
                while (true)
                {
                    if (wait && quit) return null;
                    if (queue.Count > 0) return queue.Dequeue();
                    if (!wait) return null;
                    Monitor.Wait(queue);
                }
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;
        public Handler(Looper looper) { this.looper = looper; }
        /// <summary>
        /// Always returns true, even after Quit, where Android returns false once the looper is
        /// exiting.
        /// </summary>
        public bool Post(Action action) { looper.Post(action); return true; }
    }
}
