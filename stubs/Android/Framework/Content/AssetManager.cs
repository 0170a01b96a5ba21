// Stand-in for Android.Content.Res.AssetManager: files of the app's Assets folder beside the app assembly.
using System.IO;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private static string Root
        {
            get { return Path.Combine(Android.Runtime.ResourceTable.AppDirectory ?? ".", "Assets"); }
        }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(Root, fileName);
            if (!File.Exists(path))
            {
                // A missing asset throws System.IO.FileNotFoundException here, where Xamarin
                // raises Java.IO.FileNotFoundException.
                throw new FileNotFoundException("asset not found: " + fileName, fileName);
            }

            return File.OpenRead(path);
        }
    }
}
