// Stand-in for the Java.* part of Mono.Android: the base object of every binding, the locale and exceptions.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// The handle and its ownership are ignored here; in Mono.Android this constructor wraps an
        /// existing JNI reference.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing frees nothing in this stub; Mono.Android's base releases the object's JNI
        /// reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator string(Object value) => value?.ToString();
    }

    sealed class String : Object
    {
        readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    public class Exception : System.Exception
    {
        public Exception(string message = null) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message = null) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message = null) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message = null) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country = "")
        {
            Language = language;
            Country = country ?? "";
        }

        /// <summary>The device's language, set by the device runner.</summary>
        public static Locale Default { get; set; } = new Locale("en", "US");

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
