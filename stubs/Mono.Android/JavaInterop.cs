// Stand-in for the Java interop runtime of Xamarin.Android (Android.Runtime.JNIEnv, JavaList,
// the Register/Export/Preserve attributes, Java.Interop.JniPeerMembers and its argument types)
// that generated Java bindings (001) compile against. There is no JVM here: a reference is a
// number in one table that names a managed value (a peer object, a string, a list, a class), and
// every call a binding makes to its Java class goes to JavaPeerHost.Current, the one place where
// a managed replacement of that Java class plugs in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// The reference table. A peer's handle lasts until the peer is disposed; other values get a
    /// handle per reference (NewString, NewGlobalRef…), released by DeleteLocalRef/DeleteGlobalRef.
    /// </summary>
    public static class JNIEnv
    {
        private static readonly Dictionary<IntPtr, object> values = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<IntPtr, WeakReference<object>> peers = new Dictionary<IntPtr, WeakReference<object>>();
        private static long lastHandle;

        private sealed record JavaClass(Type Type);

        private sealed record MethodId(string Name, string Signature);

        private static IntPtr NextHandle() => new IntPtr(Interlocked.Increment(ref lastHandle));

        internal static IntPtr AddPeer(object peer)
        {
            var handle = NextHandle();
            BindPeer(handle, peer);
            return handle;
        }

        internal static void BindPeer(IntPtr handle, object peer)
        {
            lock (values)
            {
                values.Remove(handle);
                peers[handle] = new WeakReference<object>(peer);
            }
        }

        private static IntPtr AddValue(object value)
        {
            if (value == null)
                return IntPtr.Zero;
            var handle = NextHandle();
            lock (values)
                values[handle] = value;
            return handle;
        }

        /// <summary>The value or peer a reference names; null for IntPtr.Zero or a released one.</summary>
        public static object GetReferent(IntPtr handle)
        {
            lock (values)
            {
                if (values.TryGetValue(handle, out var value))
                    return value;
                return peers.TryGetValue(handle, out var peer) && peer.TryGetTarget(out var target) ? target : null;
            }
        }

        private static object Take(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = GetReferent(handle);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(handle);
            return value;
        }

        public static string GetString(IntPtr handle, JniHandleOwnership transfer) => Take(handle, transfer)?.ToString();

        public static IntPtr NewString(string value) => AddValue(value);

        internal static IntPtr NewLocalRef(object value) => value is Java.Lang.Object peer ? peer.Handle : AddValue(value);

        internal static object FromLocalRef(IntPtr handle, JniHandleOwnership transfer) => Take(handle, transfer);

        /// <summary>Releases a value's reference; a peer's own handle stays until the peer is disposed.</summary>
        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (values)
                values.Remove(handle);
        }

        /// <summary>
        /// The same handle comes back, so deleting this global reference also drops the peer or
        /// value behind the original. JNI's NewGlobalRef gives a new, separate reference.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr handle) => handle;

        public static void DeleteGlobalRef(IntPtr handle)
        {
            lock (values)
            {
                values.Remove(handle);
                peers.Remove(handle);
            }
        }

        public static IntPtr GetObjectClass(IntPtr handle) => AddValue(new JavaClass(GetReferent(handle)?.GetType() ?? typeof(Java.Lang.Object)));

        internal static IntPtr FindClass(Type type) => AddValue(new JavaClass(type));

        public static bool IsInstanceOf(IntPtr handle, IntPtr classRef)
        {
            return GetReferent(classRef) is JavaClass javaClass && javaClass.Type.IsInstanceOfType(GetReferent(handle));
        }

        public static string GetClassNameFromInstance(IntPtr handle)
        {
            var value = GetReferent(handle);
            return value == null ? null : GetJniName(value.GetType()).Replace('/', '.');
        }

        /// <summary>The Java name a managed type is registered under, else its managed name.</summary>
        public static string GetJniName(Type type)
        {
            return type.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? type.FullName.Replace('.', '/');
        }

        public static IntPtr GetMethodID(IntPtr classRef, string name, string signature) => AddValue(new MethodId(name, signature));

        /// <summary>Calls a Java method of a peer through Java.Interop.JavaPeerHost.Current.</summary>
        public static unsafe void CallVoidMethod(IntPtr handle, IntPtr methodId, JValue* args)
        {
            var method = (MethodId)GetReferent(methodId);
            var self = (Java.Interop.IJavaPeerable)GetReferent(handle);
            var arguments = Java.Interop.JniPeerMembers.Decode(method.Signature, i => args[i].Value);
            Java.Interop.JavaPeerHost.Current.InvokeInstance(self?.JniPeerMembers, method.Name + "." + method.Signature, self, arguments);
        }

        /// <summary>A handle for a Java object that an implementor's base constructor binds to itself.</summary>
        public static IntPtr StartCreateInstance(string jniClassName, string signature) => NextHandle();

        /// <summary>
        /// This is empty in this stub, where Mono.Android runs the Java constructor. Here a peer's
        /// creation reaches JavaPeerHost.Current only through
        /// JniInstanceMethods.FinishCreateInstance.
        /// </summary>
        public static void FinishCreateInstance(IntPtr handle, string signature)
        {
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>Java never calls back here, so a callback is its own wrapper.</summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class JavaList<T>
    {
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            // This returns a copy, so changes to the returned list don't reach the referent.
            // Mono.Android's JavaList wraps the Java list itself.
            return JNIEnv.FromLocalRef(handle, transfer) is IEnumerable<T> items ? items.ToList() : null;
        }

        public static IntPtr ToLocalJniHandle(IList<T> items) => JNIEnv.NewLocalRef(items);
    }
}

namespace Java.Interop
{
    public interface IJavaPeerable
    {
        JniPeerMembers JniPeerMembers { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }

        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class TypeManager
    {
        private static readonly List<(string[] Packages, Converter<string, Type>[] Lookups)> registrations = new List<(string[], Converter<string, Type>[])>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (registrations)
                registrations.Add((packages, lookups));
        }

        /// <summary>The managed type name of a Java type in sorted "javaName:managedName" pairs, or null.</summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            int i = Array.BinarySearch(mappings, javaType, Comparer<string>.Create((a, b) => string.CompareOrdinal(a.Split(':')[0], b.Split(':')[0])));
            return i < 0 ? null : mappings[i].Substring(mappings[i].IndexOf(':') + 1);
        }
    }

    public readonly struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public sealed class JniType
    {
        internal JniType(string name, Type managedType)
        {
            Name = name;
            PeerReference = new JniObjectReference(Android.Runtime.JNIEnv.FindClass(managedType));
        }

        public string Name { get; }

        public JniObjectReference PeerReference { get; }
    }

    /// <summary>An argument of a Java call: a reference or a primitive, as JNI's jvalue.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct JniArgumentValue
    {
        /// <summary>
        /// This wraps the tagged JValue below, so unlike Java.Interop's 8-byte union it is not laid
        /// out as a raw jvalue.
        /// </summary>
        private readonly Android.Runtime.JValue value;

        public JniArgumentValue(IntPtr value) { this.value = new Android.Runtime.JValue(value); }
        public JniArgumentValue(JniObjectReference value) { this.value = new Android.Runtime.JValue(value.Handle); }
        public JniArgumentValue(bool value) { this.value = new Android.Runtime.JValue(value); }
        public JniArgumentValue(int value) { this.value = new Android.Runtime.JValue(value); }
        public JniArgumentValue(long value) { this.value = new Android.Runtime.JValue(value); }
        public JniArgumentValue(float value) { this.value = new Android.Runtime.JValue(value); }
        public JniArgumentValue(double value) { this.value = new Android.Runtime.JValue(value); }

        internal object Value => value.Value;
    }

    /// <summary>
    /// Where the calls of generated bindings go: creating the Java peer, instance and static
    /// methods. Arguments arrive decoded (references as their managed values, primitives boxed).
    /// No Java class is installed on the stand-in device, so by default creating a peer does
    /// nothing and a call fails; a managed replacement of a Java class sets Current.
    /// </summary>
    public class JavaPeerHost
    {
        public static JavaPeerHost Current { get; set; } = new JavaPeerHost();

        public virtual void CreateInstance(JniPeerMembers members, string constructorSignature, IJavaPeerable self, object[] arguments)
        {
        }

        public virtual object InvokeInstance(JniPeerMembers members, string encodedMember, IJavaPeerable self, object[] arguments)
        {
            throw new Java.Lang.UnsupportedOperationException($"{members?.JniPeerTypeName ?? self?.GetType().FullName}.{encodedMember}: no Java class on this device");
        }

        public virtual object InvokeStatic(JniPeerMembers members, string encodedMember, object[] arguments)
        {
            throw new Java.Lang.UnsupportedOperationException($"{members.JniPeerTypeName}.{encodedMember}: no Java class on this device");
        }
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniType(jniPeerTypeName, managedPeerType);
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType { get; }

        public JniInstanceMethods InstanceMethods { get; }

        public JniStaticMethods StaticMethods { get; }

        /// <summary>The parameters of a JNI method signature, read from its argument array.</summary>
        internal static object[] Decode(string signature, Func<int, object> argument)
        {
            var arguments = new List<object>();
            int i = signature.IndexOf('(') + 1;
            while (i > 0 && signature[i] != ')')
            {
                int start = i;
                while (signature[i] == '[')
                    i++;
                i = signature[i] == 'L' ? signature.IndexOf(';', i) + 1 : i + 1;
                object value = argument(arguments.Count);
                bool reference = signature[start] == 'L' || signature[start] == '[';
                arguments.Add(reference ? Android.Runtime.JNIEnv.GetReferent((IntPtr)value) : value);
            }
            return arguments.ToArray();
        }

        private static unsafe object[] Decode(string encodedMember, JniArgumentValue* parameters)
        {
            return Decode(encodedMember, i => parameters[i].Value);
        }

        /// <summary>A method's result as JNI gives it: a new local reference for an object.</summary>
        private static JniObjectReference Reference(object value) => new JniObjectReference(Android.Runtime.JNIEnv.NewLocalRef(value));

        public sealed class JniInstanceMethods
        {
            private readonly JniPeerMembers members;

            internal JniInstanceMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
            {
                return new JniObjectReference(Android.Runtime.JNIEnv.StartCreateInstance(members.JniPeerTypeName, constructorSignature));
            }

            public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
            {
                JavaPeerHost.Current.CreateInstance(members, constructorSignature, self, Decode(constructorSignature, parameters));
            }

            private unsafe object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
            {
                return JavaPeerHost.Current.InvokeInstance(members, encodedMember, self, Decode(encodedMember, parameters));
            }

            public unsafe void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);

            public unsafe bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, self, parameters);

            public unsafe int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Invoke(encodedMember, self, parameters);

            public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Reference(Invoke(encodedMember, self, parameters));
        }

        public sealed class JniStaticMethods
        {
            private readonly JniPeerMembers members;

            internal JniStaticMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            private unsafe object Invoke(string encodedMember, JniArgumentValue* parameters)
            {
                return JavaPeerHost.Current.InvokeStatic(members, encodedMember, Decode(encodedMember, parameters));
            }

            public unsafe void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) => Invoke(encodedMember, parameters);

            public unsafe bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, parameters);

            public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => Reference(Invoke(encodedMember, parameters));
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Xamarin.Android's member cache of a bound Java class.</summary>
    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    /// <summary>JNI's jvalue, as the older binding code passes it: the bits of one value and its kind.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct JValue
    {
        /// <summary>
        /// This JValue carries a kind tag beside its bits, so it is larger than Mono.Android's
        /// JValue, an 8-byte union with no tag. A pointer to it can't be handed on as a raw jvalue
        /// array.
        /// </summary>
        private enum Kind : byte { Reference, Boolean, Int32, Int64, Single, Double }

        private readonly long bits;
        private readonly Kind kind;

        public JValue(IntPtr value) { bits = (long)value; kind = Kind.Reference; }
        public JValue(bool value) { bits = value ? 1 : 0; kind = Kind.Boolean; }
        public JValue(int value) { bits = value; kind = Kind.Int32; }
        public JValue(long value) { bits = value; kind = Kind.Int64; }
        public JValue(float value) { bits = BitConverter.SingleToInt32Bits(value); kind = Kind.Single; }
        public JValue(double value) { bits = BitConverter.DoubleToInt64Bits(value); kind = Kind.Double; }

        internal object Value => kind switch
        {
            Kind.Boolean => bits != 0,
            Kind.Int32 => (int)bits,
            Kind.Int64 => bits,
            Kind.Single => BitConverter.Int32BitsToSingle((int)bits),
            Kind.Double => BitConverter.Int64BitsToDouble(bits),
            _ => (object)new IntPtr(bits)
        };
    }
}
