// Stand-in for Android.Views.LayoutInflater of Mono.Android: builds views from the app's layout XML files
// (Resources/layout/<name>.xml beside the app assembly). Tags name stand-in widgets or the app's own view classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Content;
using Android.Graphics;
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
                if (element.LocalName == "merge")
                {
                    if (root == null || !attachToRoot)
                    {
                        throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    }

                    this.InflateChildren(element, root);
                    return result = root;
                }

                var view = this.CreateView(element, root);
                if (root != null && attachToRoot)
                {
                    root.AddView(view);
                    return result = root;
                }

                return result = view;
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
            var name = element.LocalName == "view" ? element.GetAttribute("class") : element.LocalName;
            var type = FindType(name);
            if (type == null)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name);
            }

            View view;
            try
            {
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                view = ctor != null
                    ? (View)ctor.Invoke(new object[] { this.Context, attrs })
                    : (View)Activator.CreateInstance(type, this.Context);
            }
            catch (TargetInvocationException ex)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name + ": " + ex.InnerException.Message, ex.InnerException);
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
                if (child.LocalName == "requestFocus")
                {
                    continue;
                }

                if (child.LocalName == "include")
                {
                    var layout = ResourceTable.Resolve(child.GetAttribute("layout"));
                    var included = Load(ResourceTable.LayoutPath(layout)).DocumentElement;
                    if (included.LocalName == "merge")
                    {
                        this.InflateChildren(included, parent);
                        continue;
                    }

                    var view = this.CreateView(included, parent);
                    var attrs = new XmlAttributes(child, this.Context);
                    if (attrs.Get("id") != null)
                    {
                        view.Id = ResourceTable.Resolve(attrs.Get("id"));
                    }

                    if (attrs.Get("visibility") != null)
                    {
                        view.ApplyAttributes(new XmlAttributes(child, this.Context, "visibility"));
                    }

                    if (attrs.Get("layout_width") != null && attrs.Get("layout_height") != null)
                    {
                        view.SetLayoutParamsQuietly(parent.GenerateLayoutParams(attrs));
                    }

                    parent.AddView(view);
                    continue;
                }

                parent.AddView(this.CreateView(child, parent));
            }
        }

        /// <summary>A tag is a widget name (LinearLayout, TextView...) or a full class name, as Xamarin also allows with a lower-cased namespace.</summary>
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
                    var assemblies = new[] { ResourceTable.AppAssembly, stub }.Where(a => a != null)
                        .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();
                    foreach (var assembly in assemblies)
                    {
                        found = assembly.GetType(name) ?? assembly.GetType(name, false, true);
                        if (found != null)
                        {
                            break;
                        }
                    }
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
        private readonly string only;

        public XmlAttributes(XmlElement element, Context context, string only = null)
        {
            this.element = element;
            this.context = context;
            this.only = only;
        }

        public int AttributeCount { get { return this.element.Attributes.Count; } }

        public string GetAttributeName(int index)
        {
            return this.element.Attributes[index].LocalName;
        }

        public string GetAttributeValue(int index)
        {
            return this.element.Attributes[index].Value;
        }

        public string GetAttributeValue(string namespaceUri, string name)
        {
            var attr = namespaceUri == null
                ? this.element.Attributes.OfType<XmlAttribute>().FirstOrDefault(a => a.LocalName == name)
                : this.element.GetAttributeNode(name, namespaceUri);
            return attr?.Value;
        }

        /// <summary>Value of android:name, or null.</summary>
        public string Get(string name)
        {
            if (this.only != null && name != this.only)
            {
                return null;
            }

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

        /// <summary>A gravity attribute such as "center_vertical|right".</summary>
        public GravityFlags Gravity(string name)
        {
            var flags = GravityFlags.NoGravity;
            foreach (var part in (this.Get(name) ?? string.Empty).Split('|'))
            {
                if (Enum.TryParse(part.Replace("_", string.Empty), true, out GravityFlags flag))
                {
                    flags |= flag;
                }
            }

            return flags;
        }

        public float Float(string name, float defaultValue)
        {
            return float.TryParse(this.Get(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        /// <summary>A drawable attribute: `@drawable/x`, `@color/x` or `#rrggbb`.</summary>
        public Drawable Drawable(string value)
        {
            if (value.StartsWith("#", StringComparison.Ordinal))
            {
                return new ColorDrawable(Color.ParseColor(value));
            }

            var id = ResourceTable.Resolve(value);
            if (id != 0 && value.StartsWith("@drawable/", StringComparison.Ordinal))
            {
                return this.context.Resources.GetDrawable(id);
            }

            return null;
        }
    }
}
