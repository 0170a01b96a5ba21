// Stand-in for the resource lookup of Xamarin.Android (Android.Runtime): reads the app's generated `Resource` class
// and the resource files copied beside the app assembly (Resources/layout, Resources/values, Resources/drawable*).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Android.Runtime
{
    public static class ResourceTable
    {
        private static readonly Dictionary<string, Dictionary<string, int>> Ids = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Dictionary<int, string>> Names = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public static Assembly AppAssembly { get; private set; }

        public static string AppDirectory { get; private set; }

        public static void Load(Assembly app, string appDir)
        {
            AppAssembly = app;
            AppDirectory = appDir;
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Layout") != null)
                ?? app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            if (resource != null)
            {
                foreach (var kind in resource.GetNestedTypes())
                {
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.FieldType == typeof(int))
                        {
                            Register(kind.Name, field.Name, (int)field.GetValue(null));
                        }
                    }
                }
            }

            var values = Path.Combine(appDir, "Resources", "values");
            if (Directory.Exists(values))
            {
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load(file);
                    // Only string elements are read; plurals, string arrays and other values
                    // resources are not.
                    foreach (XmlElement e in doc.SelectNodes("/resources/string"))
                    {
                        Strings[e.GetAttribute("name")] = UnescapeString(e.InnerText);
                    }
                }
            }
        }

        /// <summary>Name of a resource id (ids of views first, then any other kind).</summary>
        public static string NameOf(int id)
        {
            return NameOf("Id", id) ?? Names.Keys.ToList().Select(k => NameOf(k, id)).FirstOrDefault(n => n != null);
        }

        public static string NameOf(string kind, int id)
        {
            lock (Names)
            {
                return Names.TryGetValue(kind, out var map) && map.TryGetValue(id, out var name) ? name : null;
            }
        }

        public static int IdOf(string kind, string name)
        {
            lock (Names)
            {
                return Ids.TryGetValue(kind, out var map) && map.TryGetValue(name, out var id) ? id : 0;
            }
        }

        /// <summary>Resolves a reference such as `@string/x`, `@drawable/y` or `@+id/z` to its id (0 when unknown).</summary>
        public static int Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
            {
                return 0;
            }

            var slash = reference.IndexOf('/');
            if (slash < 0)
            {
                return 0;
            }

            // A framework reference such as @android:string/ok keeps android: in its kind and
            // resolves to 0, where Android resolves it.
            var kind = reference.Substring(1, slash - 1).TrimStart('+');
            return IdOf(kind, reference.Substring(slash + 1));
        }

        public static string GetString(int id)
        {
            var name = NameOf("String", id);
            if (name == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("No string resource has the id 0x" + id.ToString("x"));
            }

            return GetString(name);
        }

        public static string GetString(string name)
        {
            if (!Strings.TryGetValue(name, out var value))
            {
                throw new Android.Content.Res.Resources.NotFoundException("String resource @string/" + name);
            }

            return value.StartsWith("@string/", StringComparison.Ordinal) ? GetString(value.Substring(8)) : value;
        }

        /// <summary>Text of an attribute value: `@string/x` is looked up, anything else is literal.</summary>
        public static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/", StringComparison.Ordinal))
            {
                return GetString(value.Substring(8));
            }

            return value;
        }

        public static string LayoutPath(int id)
        {
            var name = NameOf("Layout", id);
            if (name == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("No layout resource has the id 0x" + id.ToString("x"));
            }

            // Only the unqualified layout folder is searched; Android would also pick layout-land
            // or other qualified variants.
            var dir = Path.Combine(AppDirectory, "Resources", "layout");
            var file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (file == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Layout file " + name + ".xml");
            }

            return file;
        }

        /// <summary>The file of a drawable resource (from any Resources/drawable* folder), or null when there is none.</summary>
        public static string DrawablePath(string name)
        {
            var res = Path.Combine(AppDirectory ?? ".", "Resources");
            if (name == null || !Directory.Exists(res))
            {
                return null;
            }

            // Shorter folder names are tried first, so drawable comes before any qualified folder
            // such as drawable-hdpi, where Android picks the folder best matching the screen
            // density.
            return Directory.GetDirectories(res, "drawable*").OrderBy(d => d.Length)
                .SelectMany(d => Directory.GetFiles(d))
                .FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name, StringComparison.OrdinalIgnoreCase));
        }

        private static void Register(string kind, string name, int id)
        {
            if (!Ids.TryGetValue(kind, out var map))
            {
                Ids[kind] = map = new Dictionary<string, int>();
            }

            map[name] = id;
            if (!Names.TryGetValue(kind, out var names))
            {
                Names[kind] = names = new Dictionary<int, string>();
            }

            names[id] = name;
        }

        private static string UnescapeString(string raw)
        {
            var text = System.Text.RegularExpressions.Regex.Replace(raw.Trim(), "\\s+", " ");

            var sb = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    var c = text[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                {
                    sb.Append(text[i]);
                }
            }

            return sb.ToString();
        }
    }
}
