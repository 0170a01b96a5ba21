/*
 * Stores single strings and string arrays in the app's private shared-preferences file, named
 * after the package and opened afresh by every method. An array under key k is flattened into an
 * int count at k plus the size suffix and one string per item at k_0, k_1 and so on. GetArray
 * reads those entries back in order, and SetArray clears the old entries before writing new ones.
 */
using Android.Content;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using System.Collections.Generic;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	public class AndroidLocalPreferences : ILocalPreferences
    {

        private const string Size = "_size";

        private readonly Context context;

        public AndroidLocalPreferences(Context context)
        {
            this.context = context;
        }

		public string[] GetArray(string key)
        {
            // A missing count reads as 0, so both an absent key and an array saved as empty come
            // back as null rather than as an empty array.
            var prefs = this.context.GetSharedPreferences(this.context.PackageName, FileCreationMode.Private);
            var size = prefs.GetInt(key + Size, 0);
            if (size > 0)
            {
                List<string> array = new List<string>(size);
                for (var i = 0; i < size; i++)
                {
                    // An item missing below the stored count comes back as an empty string.
                    array.Add(prefs.GetString(key + "_" + i, string.Empty));
                }
                return array.ToArray();
            }
            else
            {
                return null;
            }
        }

		public string GetProperty(string key)
        {
            var prefs = this.context.GetSharedPreferences(this.context.PackageName, FileCreationMode.Private);
            // A missing key yields an empty string, not null.
            return prefs.GetString(key, string.Empty);
        }

		public void SetArray(string key, string[] values)
        {
            // Clearing first matters when the new array is shorter: writing two items over three
            // would otherwise leave k_2 behind. The removal commits separately, before the new
            // entries are written.
            this.RemoveArray(key);
            // values must not be null; an empty array just leaves the key removed.
            if (values.Length > 0)
            {
                var prefs = this.context.GetSharedPreferences(this.context.PackageName, FileCreationMode.Private);
                var editor = prefs.Edit();
                editor.PutInt(key + Size, values.Length);
                for (var i = 0; i < values.Length; i++)
                {
                    editor.PutString(key + "_" + i, values[i]);
                }
                // Commit writes synchronously, so a following GetArray sees the new entries.
                editor.Commit();
            }
        }

		public void SetProperty(string key, string value)
        {
            var prefs = this.context.GetSharedPreferences(this.context.PackageName, FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutString(key, value);
            editor.Commit();
        }

		private void RemoveArray(string key)
        {
            var prefs = this.context.GetSharedPreferences(this.context.PackageName, FileCreationMode.Private);
            var size = prefs.GetInt(key + Size, 0);
            if (size > 0)
            {
                var editor = prefs.Edit();
                for (var i = 0; i < size; i++)
                {
                    editor.Remove(key + "_" + i);
                }
                editor.Remove(key + Size);
                editor.Commit();
            }
        }
    }
}
