// Stand-in for the Android host (Mono.Android): Android.Views — views keeping their state and raising their events,
// layout inflation from Resources/layout, options menus from Resources/menu, keys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum GravityFlags { Center = 17 }
    public enum SoftInput { AdjustResize = 16 }
    public enum DescendantFocusability { BeforeDescendants = 131072, AfterDescendants = 262144, BlockDescendants = 393216 }
    public enum Keycode { Back = 4 }
    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public sealed class MotionEvent : Java.Lang.Object { MotionEvent() { } }

    public abstract class ActionMode : Java.Lang.Object
    {
        public interface ICallback : IJavaObject { }
    }

    public class GestureDetector : Java.Lang.Object
    {
        GestureDetector() { }

        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }

    static class Attrs
    {
        internal static string AndroidValue(this IAttributeSet attrs, string name) => attrs?.GetAttributeValue(ResourceTable.AndroidNs, name);
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context, IAttributeSet attrs = null, int defStyleAttr = 0)
        {
            Context = context;
            Id = ResourceTable.ViewId(attrs.AndroidValue("id"));
            if (attrs.AndroidValue("visibility") is string visibility) Visibility = Enum.Parse<ViewStates>(visibility, true);
            Enabled = attrs.AndroidValue("enabled") != "false";
            if (attrs.AndroidValue("alpha") is string alpha) Alpha = float.Parse(alpha, CultureInfo.InvariantCulture);
            Tag = attrs.AndroidValue("tag");
            ContentDescription = ResourceTable.Text(attrs.AndroidValue("contentDescription"));
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewGroup Parent { get; internal set; }
        public object Tag { get; set; }
        public string ContentDescription { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool IsFocused { get; private set; }
        public int MeasuredWidth { get; private set; }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// The listener is ignored and never called, unlike Android, which stores it and calls it
        /// on a long press.
        /// </summary>
        public void SetOnLongClickListener(IOnLongClickListener l) { }

        // Focus moves within the view tree: the view that held it loses it first.
        public bool RequestFocus()
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            var previous = root.Find(v => v.IsFocused);
            if (previous != this) previous?.SetFocus(false);
            SetFocus(true);
            return true;
        }

        public void ClearFocus() => SetFocus(false);

        void SetFocus(bool focused)
        {
            if (IsFocused == focused) return;
            IsFocused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        /// <summary>
        /// The size bits of each spec are taken whatever its mode, unlike Android, which falls back
        /// to the suggested minimum size for an unspecified spec.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(widthMeasureSpec & 0x3FFFFFFF, heightMeasureSpec & 0x3FFFFFFF);

        /// <summary>
        /// Only the width is kept and the height is dropped, unlike Android, which stores both
        /// measured dimensions.
        /// </summary>
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) => MeasuredWidth = measuredWidth;

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        /// <summary>
        /// No action mode is started and the callback is ignored, unlike Android, which starts one.
        /// </summary>
        public virtual ActionMode StartActionMode(ActionMode.ICallback callback) => null;
        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// An id of NoId matches the first view without an id, often the root, unlike Android,
        /// which returns null for NoId.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => (T)Find(v => v.Id == id);
        internal virtual View Find(Predicate<View> match) => match(this) ? this : null;

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        protected ViewGroup(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public DescendantFocusability DescendantFocusability { get; set; }
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            // The check matches Android, but Android raises an IllegalStateException where this
            // stub throws InvalidOperationException.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            children.Add(child);
            OnViewAdded(child);
        }

        internal virtual void OnViewAdded(View child) { }

        public void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        internal override View Find(Predicate<View> match) =>
            base.Find(match) ?? children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
        }
    }

    // Builds view trees from Resources/layout/<name>.xml: short tags are Android.Widget/Views/Webkit classes, dotted
    // tags are classes of the loaded assemblies by full or [Register] name; android:id="@+id/x" is Resource.Id.x.
    public class LayoutInflater : Java.Lang.Object
    {
        protected internal LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }

        public static LayoutInflater From(Context context) => (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// No layout params are generated from root, so LayoutParameters stays null, unlike
        /// Android, which builds them from root's layout attributes when root is given.
        /// </summary>
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(ResourceTable.Xml("Layout", resource), root);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element, View parent)
        {
            var name = element.Name.LocalName;
            // <include layout="@layout/x"/> stands for the views of layout x.
            if (name == "include")
                return Create(ResourceTable.Xml("Layout", ResourceTable.Id("Layout", ((string)element.Attribute("layout")).Substring("@layout/".Length))), parent);
            var view = OnCreateView(Context, parent, name, new XmlAttributeSet(element)) ?? throw new InflateException("Error inflating class " + name);
            foreach (var child in element.Elements())
                (view as ViewGroup ?? throw new InflateException(name + " cannot hold child views")).AddView(Create(child, view));
            return view;
        }

        public virtual View OnCreateView(Context context, View parent, string name, IAttributeSet attrs) =>
            Instantiate(ViewType(name), context, attrs);

        internal static Type ViewType(string name) =>
            (name.Contains('.')
                ? ResourceTable.FindType(name, typeof(View))
                : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null))
            ?? throw new InflateException("Error inflating class " + name);

        // The view's (Context, IAttributeSet[, optional...]) constructor, as Android calls it.
        internal static View Instantiate(Type type, Context context, IAttributeSet attrs)
        {
            var ctor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault(c =>
            {
                var p = c.GetParameters();
                return p.Length >= 2 && p[0].ParameterType == typeof(Context) && p[1].ParameterType == typeof(IAttributeSet) && p.Skip(2).All(x => x.IsOptional);
            }) ?? throw new InflateException(type.FullName + " has no (Context, IAttributeSet) constructor");
            try { return (View)ctor.Invoke(new object[] { context, attrs }.Concat(ctor.GetParameters().Skip(2).Select(p => p.DefaultValue)).ToArray()); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XAttribute[] attributes;
            public XmlAttributeSet(XElement e) { attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray(); }
            public int AttributeCount => attributes.Length;
            public string GetAttributeName(int index) => attributes[index].Name.LocalName;
            public string GetAttributeValue(int index) => attributes[index].Value;

            public string GetAttributeValue(string namespaceURI, string name) =>
                attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI))?.Value;
        }

        internal static IAttributeSet Attributes(XElement e) => new XmlAttributeSet(e);
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem FindItem(int id);
        int Size();
        IMenuItem GetItem(int index);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        View ActionView { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
    }

    sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int id) { ItemId = id; }
        internal string Title;
        internal int IconRes;
        internal object ActionProvider;
        public int ItemId { get; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public bool IsVisible { get; internal set; } = true;
        public View ActionView { get; internal set; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
    }

    // Adds the items of Resources/menu/<name>.xml (groups and submenus flattened); app:actionViewClass makes the action view.
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        internal MenuInflater(Context context) { this.context = context; }

        /// <summary>
        /// android:icon, showAsAction and ordering are not read, so IconRes stays 0, unlike
        /// Android. The cast below throws for any IMenu other than this stub's Menu.
        /// </summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var e in ResourceTable.Xml("Menu", menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var attrs = LayoutInflater.Attributes(e);
                var item = new MenuItem(ResourceTable.ViewId(attrs.AndroidValue("id"))) { Title = ResourceTable.Text(attrs.AndroidValue("title")), IsVisible = attrs.AndroidValue("visible") != "false" };
                if (attrs.GetAttributeValue(null, "actionViewClass") is string viewClass)
                    item.ActionView = LayoutInflater.Instantiate(LayoutInflater.ViewType(viewClass), context, null);
                ((Menu)menu).Items.Add(item);
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}
