// Stand-in for Android.OS.Bundle: a plain key/value map.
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
            if (other != null)
            {
                foreach (var entry in other.values)
                {
                    this.values[entry.Key] = entry.Value;
                }
            }
        }

        public int Size()
        {
            return this.values.Count;
        }

        public bool IsEmpty { get { return this.values.Count == 0; } }

        public ICollection<string> KeySet()
        {
            return new List<string>(this.values.Keys);
        }

        public bool ContainsKey(string key)
        {
            return this.values.ContainsKey(key);
        }

        public Java.Lang.Object Get(string key)
        {
            if (!this.values.TryGetValue(key, out var value) || value == null)
            {
                return null;
            }

            return value as Java.Lang.Object ?? new Java.Lang.String(value is string[] array ? "[" + string.Join(", ", array) + "]" : value.ToString());
        }

        public void Remove(string key)
        {
            this.values.Remove(key);
        }

        public void PutAll(Bundle other)
        {
            foreach (var entry in other.values)
            {
                this.values[entry.Key] = entry.Value;
            }
        }

        public void PutString(string key, string value) { this.values[key] = value; }

        public void PutInt(string key, int value) { this.values[key] = value; }

        public void PutLong(string key, long value) { this.values[key] = value; }

        public void PutBoolean(string key, bool value) { this.values[key] = value; }

        public void PutStringArray(string key, string[] value) { this.values[key] = value; }

        internal void PutObject(string key, object value) { this.values[key] = value; }

        public string GetString(string key)
        {
            return this.values.TryGetValue(key, out var value) ? value as string : null;
        }

        public string GetString(string key, string defaultValue)
        {
            return this.GetString(key) ?? defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return this.values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            return this.values.TryGetValue(key, out var value) && value is long l ? l : defaultValue;
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            return this.values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
        }

        public string[] GetStringArray(string key)
        {
            return this.values.TryGetValue(key, out var value) ? value as string[] : null;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var entry in this.values)
            {
                var value = entry.Value is string[] array ? "[" + string.Join(", ", array) + "]" : entry.Value;
                parts.Add(entry.Key + "=" + value);
            }

            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
