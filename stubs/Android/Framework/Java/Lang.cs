// Stand-in for Java.Lang of Mono.Android (Object, Runnable, JavaSystem, ...): plain managed classes.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public IntPtr Handle { get { return IntPtr.Zero; } }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) { return value == null ? null : new String(value); }

        public static implicit operator Object(int value) { return new Integer(value); }

        public static implicit operator Object(long value) { return new Long(value); }

        public static implicit operator Object(bool value) { return new Boolean(value); }
    }

    public interface ICharSequence : IDisposable
    {
        int Length();

        char CharAt(int index);
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value) { this.value = value ?? string.Empty; }

        public int Length() { return this.value.Length; }

        public char CharAt(int index) { return this.value[index]; }

        public override string ToString() { return this.value; }

        public override bool Equals(object obj) { return obj is String s && s.value == this.value; }

        public override int GetHashCode() { return this.value.GetHashCode(); }
    }

    public sealed class Integer : Object
    {
        public Integer(int value) { this.Value = value; }

        public int Value { get; }

        public int IntValue() { return this.Value; }

        public override string ToString() { return this.Value.ToString(); }
    }

    public sealed class Long : Object
    {
        public Long(long value) { this.Value = value; }

        public long Value { get; }

        public long LongValue() { return this.Value; }

        public override string ToString() { return this.Value.ToString(); }
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) { this.Value = value; }

        public bool Value { get; }

        public bool BooleanValue() { return this.Value; }

        public override string ToString() { return this.Value ? "true" : "false"; }
    }

    public interface IRunnable : IDisposable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action) { this.action = action; }

        public virtual void Run() { this.action?.Invoke(); }
    }

    public static class JavaSystem
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis() { return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds; }

        public static void Gc() { GC.Collect(); }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }

        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }

        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }
    }
}
