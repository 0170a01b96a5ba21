// Stand-in for Android.OS.Bundle: a plain key/value map (the intent extras).
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            foreach (var entry in other.values)
            {
                this.values[entry.Key] = entry.Value;
            }
        }

        public int Size()
        {
            return this.values.Count;
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(this.values.Keys);
        }

        public Java.Lang.Object Get(string key)
        {
            // Any non-null value comes back as a Java.Lang.String of its text, even a string
            // array, while Android's Bundle.get returns the stored object itself.
            return this.values.TryGetValue(key, out var value) && value != null ? new Java.Lang.String(Text(value)) : null;
        }

        public void PutString(string key, string value) { this.values[key] = value; }

        public void PutStringArray(string key, string[] value) { this.values[key] = value; }

        public string GetString(string key)
        {
            return this.values.TryGetValue(key, out var value) ? value as string : null;
        }

        private static string Text(object value)
        {
            return value is string[] array ? "[" + string.Join(", ", array) + "]" : value.ToString();
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var entry in this.values)
            {
                parts.Add(entry.Key + "=" + (entry.Value == null ? "null" : Text(entry.Value)));
            }

            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
