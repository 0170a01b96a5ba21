// Stand-in for Android.Views.LayoutInflater of Mono.Android: builds views from the app's layout XML files
// (Resources/layout/<name>.xml beside the app assembly). Tags name stand-in widgets or the app's own view classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly string[] Prefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        private static readonly Dictionary<string, XmlDocument> Documents = new Dictionary<string, XmlDocument>();

        private LayoutInflater(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            // A new inflater on every call, whereas Android returns the context's
            // LAYOUT_INFLATER_SERVICE instance.
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return this.Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Load(ResourceTable.LayoutPath(resource)).DocumentElement;
            View result = null;
            View.SuppressLayout++;
            try
            {
                // attachToRoot is ignored: the new view is never added to root and is itself
                // returned, while Android adds it and returns root when attachToRoot is true.
                return result = this.CreateView(element, root);
            }
            finally
            {
                View.SuppressLayout--;
                result?.RequestLayout();
            }
        }

        private static XmlDocument Load(string path)
        {
            lock (Documents)
            {
                if (!Documents.TryGetValue(path, out var doc))
                {
                    doc = new XmlDocument { XmlResolver = null };
                    doc.Load(path);
                    Documents[path] = doc;
                }

                return doc;
            }
        }

        /// <summary>Creates the view of one element (with its children) and gives it the layout params its parent would.</summary>
        private View CreateView(XmlElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributes(element, this.Context);
            var name = element.LocalName;
            var type = FindType(name);
            if (type == null)
            {
                throw new InflateException("No view class for the layout tag " + name);
            }

            View view;
            try
            {
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                // Views lacking a (Context, IAttributeSet) constructor fall back to (Context);
                // Android requires the two-argument constructor and fails inflation without it.
                view = ctor != null
                    ? (View)ctor.Invoke(new object[] { this.Context, attrs })
                    : (View)Activator.CreateInstance(type, this.Context);
            }
            catch (TargetInvocationException ex)
            {
                throw new InflateException("Making a " + name + " from its layout failed: " + ex.InnerException.Message, ex.InnerException);
            }

            view.ApplyAttributes(attrs);
            if (parent != null)
            {
                view.SetLayoutParamsQuietly(parent.GenerateLayoutParams(attrs));
            }

            if (view is ViewGroup group)
            {
                this.InflateChildren(element, group);
            }

            view.FinishInflate();
            return view;
        }

        private void InflateChildren(XmlElement element, ViewGroup parent)
        {
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                parent.AddView(this.CreateView(child, parent));
            }
        }

        /// <summary>A tag is a widget name (LinearLayout, TextView...) or the full name of one of the app's view classes.</summary>
        private static Type FindType(string name)
        {
            lock (Types)
            {
                if (Types.TryGetValue(name, out var found))
                {
                    return found;
                }

                var stub = typeof(View).Assembly;
                if (name.IndexOf('.') < 0)
                {
                    found = Prefixes.Select(p => stub.GetType(p + name)).FirstOrDefault(t => t != null);
                }
                else
                {
                    found = ResourceTable.AppAssembly.GetType(name);
                }

                if (found != null && !typeof(View).IsAssignableFrom(found))
                {
                    found = null;
                }

                Types[name] = found;
                return found;
            }
        }
    }

    /// <summary>
    /// Derives from System.Exception; the Android class is a Java RuntimeException.
    /// </summary>
    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }

        public InflateException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>The attributes of one layout element, handed to view constructors as their IAttributeSet.</summary>
    internal sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly XmlElement element;
        private readonly Context context;

        public XmlAttributes(XmlElement element, Context context)
        {
            this.element = element;
            this.context = context;
        }

        /// <summary>Value of android:name, or null.</summary>
        public string Get(string name)
        {
            var attr = this.element.GetAttributeNode(name, AndroidNs);
            return attr?.Value;
        }

        public int Dimension(string name, int defaultValue)
        {
            var value = this.Get(name);
            return value == null ? defaultValue : TypedValue.ParseDimension(value, this.context.Resources.DisplayMetrics);
        }

        /// <summary>layout_width / layout_height: match_parent, fill_parent, wrap_content or a dimension.</summary>
        public int Size(string name)
        {
            switch (this.Get(name))
            {
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                default:
                    return this.Dimension(name, 0);
            }
        }

        public float Float(string name, float defaultValue)
        {
            return float.TryParse(this.Get(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        /// <summary>A drawable attribute: `@drawable/x`.</summary>
        public Drawable Drawable(string value)
        {
            var id = ResourceTable.Resolve(value);
            if (id != 0 && value.StartsWith("@drawable/", StringComparison.Ordinal))
            {
                return this.context.Resources.GetDrawable(id);
            }

            return null;
        }
    }
}
