// Stand-in for the Java.Lang, Java.Util, Java.IO and Java.Net bindings of Mono.Android (no Android
// reference pack is installed here): a managed base object, boxed values, a file path on System.IO.
using System;

namespace Java.Lang
{
    /// <summary>
    /// A managed object stands for its own Java peer. Its handle names it in the stand-in's
    /// reference table (JNIEnv), made when first asked for; bindings that create their Java peer
    /// themselves (constructed with IntPtr.Zero) have none until SetHandle.
    /// </summary>
    public partial class Object : IDisposable, Android.Runtime.IJavaObject, Java.Interop.IJavaPeerable
    {
        private IntPtr handle;
        private bool awaitingPeer;
        private bool disposed;

        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            if (handle == IntPtr.Zero)
                awaitingPeer = true;
            else
                SetHandle(handle, transfer);
        }

        public IntPtr Handle
        {
            get
            {
                if (disposed)
                    return IntPtr.Zero;
                if (handle == IntPtr.Zero && !awaitingPeer)
                    handle = Android.Runtime.JNIEnv.AddPeer(this);
                return handle;
            }
        }

        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, Android.Runtime.JniHandleOwnership transfer)
        {
            handle = value;
            awaitingPeer = false;
            Android.Runtime.JNIEnv.BindPeer(value, this);
        }

        public static T GetObject<T>(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : class
        {
            // Only a value already in the table comes back, and transfer is ignored. For a Java
            // object with no wrapper yet, Mono.Android creates one of type T; this stub gives
            // null.
            return Android.Runtime.JNIEnv.GetReferent(handle) as T;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : class
        {
            return GetObject<T>(handle, transfer);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (handle != IntPtr.Zero)
                Android.Runtime.JNIEnv.DeleteGlobalRef(handle);
            disposed = true;
        }

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(bool value) => new Boolean(value);

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator int(Object value) => ((Integer)value).IntValue();

        public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();

        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        char CharAt(int index);

        int Length();
    }

    public static class Character
    {
        public static bool IsDigit(char ch) => char.IsDigit(ch);
    }

    public interface IRunnable
    {
        void Run();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString() => value;

        public char CharAt(int index) => value[index];

        public int Length() => value.Length;

        public override bool Equals(object obj) => obj is String other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Integer : Object
    {
        private readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int IntValue() => value;

        public static explicit operator Integer(int value) => new Integer(value);

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is Integer other && other.value == value;

        public override int GetHashCode() => value;
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public bool BooleanValue() => value;

        public static explicit operator Boolean(bool value) => new Boolean(value);

        public override string ToString() => value ? "true" : "false";

        public override bool Equals(object obj) => obj is Boolean other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }
    }

    public class OutOfMemoryError : Throwable
    {
    }

    public class UnsupportedOperationException : Throwable
    {
        public UnsupportedOperationException(string message) : base(message) { }
    }

    public class IllegalStateException : Throwable
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : Throwable
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    /// <summary>A Java class, named by the managed type of its peers.</summary>
    public sealed class Class : Object
    {
        private readonly Type type;

        private Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public string Name => Android.Runtime.JNIEnv.GetJniName(type).Replace('/', '.');

        public bool IsInstance(object value) => type.IsInstanceOfType(value);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent.AbsolutePath, child)
        {
        }

        public string AbsolutePath { get; }

        /// <summary>
        /// This is always the absolute form here. Java's getPath gives the path as it was passed,
        /// relative or not.
        /// </summary>
        public string Path => AbsolutePath;

        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            // A failure throws here (for example UnauthorizedAccessException). Java's mkdirs
            // returns false instead.
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }
}

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        public InetAddress(System.Net.IPAddress address)
        {
            Address = address;
        }

        public System.Net.IPAddress Address { get; }

        public string HostAddress => Address.ToString();
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly System.Globalization.CultureInfo culture;

        private Locale(System.Globalization.CultureInfo culture)
        {
            this.culture = culture;
        }

        /// <summary>The device's language, from this machine's current culture.</summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);

        /// <summary>Java's form: language_COUNTRY, such as en_US.</summary>
        public override string ToString() => culture.Name.Replace('-', '_');
    }
}

namespace Java.Util.Concurrent
{
    public class CountDownLatch : Java.Lang.Object
    {
        private readonly System.Threading.CountdownEvent countdown;

        public CountDownLatch(int count)
        {
            countdown = new System.Threading.CountdownEvent(count);
        }

        public void CountDown()
        {
            if (!countdown.IsSet)
                countdown.Signal();
        }

        public void Await() => countdown.Wait();
    }
}

namespace Java.Util.Concurrent.Atomic
{
    public class AtomicInteger : Java.Lang.Object
    {
        private int value;

        public AtomicInteger(int initialValue)
        {
            value = initialValue;
        }

        public int Get() => System.Threading.Volatile.Read(ref value);

        public bool CompareAndSet(int expect, int update) => System.Threading.Interlocked.CompareExchange(ref value, update, expect) == expect;
    }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>A managed peer is already of its Java type: the cast is a plain one.</summary>
        public static T JavaCast<T>(this object instance) where T : class => (T)instance;
    }
}
