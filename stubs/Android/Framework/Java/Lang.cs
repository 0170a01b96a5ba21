// Stand-in for Java.Lang of Mono.Android (Object, String, JavaSystem, exceptions): plain managed classes.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No Java peer stands behind these objects, so disposing frees nothing, unlike
        /// Mono.Android, where it releases the JNI handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : IDisposable
    {
        int Length();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value) { this.value = value ?? string.Empty; }

        public int Length() { return this.value.Length; }

        public override string ToString() { return this.value; }

        public override bool Equals(object obj) { return obj is String s && s.value == this.value; }

        public override int GetHashCode() { return this.value.GetHashCode(); }
    }

    public static class JavaSystem
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis() { return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds; }
    }

    public class Exception : System.Exception
    {
        public Exception() { }

        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }
    }

    public class InterruptedException : Exception
    {
    }
}
