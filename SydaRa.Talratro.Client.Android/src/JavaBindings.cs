/*
 * Lets managed objects pass through APIs that accept only Java.Lang.Object: ToJavaObject wraps a
 * reference, and the From methods give it back when called with the same T that was used to wrap
 * it.
 */
namespace SydaRa.Talratro.Client.Android
{
    using Java.Lang;

    public static class JavaConverter
    {
        public static T FromJavaObject<T>(this Java.Lang.Object wrapper) where T : class
        {
            if (wrapper != null)
            {
                // Throws InvalidCastException unless the object is a JavaObjectWrapper of this
                // exact T; a wrapper of a derived type does not match.
                var typedWrapper = (JavaObjectWrapper<T>) wrapper;
                return typedWrapper.Instance;
            }
            return null;
        }

        public static T FromJavaObjectSafe<T>(this Java.Lang.Object wrapper) where T : class
        {
            // A null input and a wrapper of another type both give null here.
            var typedWrapper = wrapper as JavaObjectWrapper<T>;
            if (typedWrapper != null)
            {
                return typedWrapper.Instance;
            }
            return null;
        }

        public static JavaObjectWrapper<T> ToJavaObject<T> (this T objectToWrap) where T : class
        {
            return new JavaObjectWrapper<T>(objectToWrap);
        }
    }

    public class JavaObjectWrapper<T> : Java.Lang.Object where T : class
    {
        private readonly T innerObject;

        public JavaObjectWrapper(T objectToWrap)
        {
            this.innerObject = objectToWrap;
        }

        public T Instance
        {
            get
            {
                return this.innerObject;
            }
        }
    }
}
