// Stand-in for Java.IO.File (a path, as java.io.File) and the Java.Util.Concurrent / Java.Interop bits the app uses.
using System;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string path)
        {
            if (path != null && path.StartsWith("file://", StringComparison.Ordinal))
            {
                path = Uri.UnescapeDataString(path.Substring("file://".Length));
            }

            this.path = path;
        }

        public File(File parent, string child)
            : this(parent == null ? child : System.IO.Path.Combine(parent.path, child))
        {
        }

        /// <summary>
        /// GetFullPath resolves . and .. segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public string AbsolutePath { get { return System.IO.Path.GetFullPath(this.path); } }

        public string Name { get { return System.IO.Path.GetFileName(this.path.TrimEnd('/')); } }

        public string Parent { get { return System.IO.Path.GetDirectoryName(this.AbsolutePath.TrimEnd('/')); } }

        public File ParentFile { get { return this.Parent == null ? null : new File(this.Parent); } }

        public override string ToString()
        {
            return this.path;
        }
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
        Seconds,
    }

    public class CountDownLatch : Java.Lang.Object
    {
        private readonly object gate = new object();
        private long count;

        public CountDownLatch(int count)
        {
            this.count = count;
        }

        public void CountDown()
        {
            lock (this.gate)
            {
                if (this.count > 0 && --this.count == 0)
                {
                    System.Threading.Monitor.PulseAll(this.gate);
                }
            }
        }

        public bool Await(long timeout, TimeUnit unit)
        {
            var end = DateTime.UtcNow.AddSeconds(timeout);
            lock (this.gate)
            {
                while (this.count > 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }

                    System.Threading.Monitor.Wait(this.gate, left);
                }

                return true;
            }
        }
    }
}

namespace Java.Interop
{
    /// <summary>Marks a method that JavaScript of a WebView may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
    }
}
