// Stand-in for Java.IO.File (a path, as java.io.File) and Java.Util.Concurrent / Java.Interop bits the app uses.
using System;
using System.IO;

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

        public File(string parent, string child)
            : this(parent == null ? child : System.IO.Path.Combine(parent, child))
        {
        }

        public string Path { get { return this.path; } }

        public string AbsolutePath { get { return System.IO.Path.GetFullPath(this.path); } }

        public string CanonicalPath { get { return this.AbsolutePath; } }

        public string Name { get { return System.IO.Path.GetFileName(this.path.TrimEnd('/')); } }

        public string Parent { get { return System.IO.Path.GetDirectoryName(this.AbsolutePath.TrimEnd('/')); } }

        public File ParentFile { get { return this.Parent == null ? null : new File(this.Parent); } }

        public File AbsoluteFile { get { return new File(this.AbsolutePath); } }

        public bool IsDirectory { get { return Directory.Exists(this.path); } }

        public bool IsFile { get { return System.IO.File.Exists(this.path); } }

        public bool Exists()
        {
            return System.IO.File.Exists(this.path) || Directory.Exists(this.path);
        }

        public long Length()
        {
            return System.IO.File.Exists(this.path) ? new FileInfo(this.path).Length : 0;
        }

        public bool Mkdirs()
        {
            if (Directory.Exists(this.path))
            {
                return false;
            }

            Directory.CreateDirectory(this.path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(this.path))
            {
                System.IO.File.Delete(this.path);
                return true;
            }

            if (Directory.Exists(this.path) && Directory.GetFileSystemEntries(this.path).Length == 0)
            {
                Directory.Delete(this.path);
                return true;
            }

            return false;
        }

        public File[] ListFiles()
        {
            if (!Directory.Exists(this.path))
            {
                return null;
            }

            return Array.ConvertAll(Directory.GetFileSystemEntries(this.path), p => new File(p));
        }

        public override string ToString()
        {
            return this.path;
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message)
            : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
        Milliseconds,
        Seconds,
        Minutes,
    }

    public class CountDownLatch : Java.Lang.Object
    {
        private readonly object gate = new object();
        private long count;

        public CountDownLatch(int count)
        {
            this.count = count;
        }

        public long Count { get { lock (this.gate) { return this.count; } } }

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

        public void Await()
        {
            lock (this.gate)
            {
                while (this.count > 0)
                {
                    System.Threading.Monitor.Wait(this.gate);
                }
            }
        }

        public bool Await(long timeout, TimeUnit unit)
        {
            var millis = unit == TimeUnit.Seconds ? timeout * 1000 : unit == TimeUnit.Minutes ? timeout * 60000 : timeout;
            var end = DateTime.UtcNow.AddMilliseconds(millis);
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

namespace Java.Lang
{
    public class InterruptedException : Exception
    {
        public InterruptedException()
        {
        }
    }
}

namespace Java.Interop
{
    /// <summary>Marks a method that JavaScript of a WebView may call (the WebView stand-in looks for it).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }
}
