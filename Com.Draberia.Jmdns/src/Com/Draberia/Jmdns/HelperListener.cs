/*
 * Connects the Java HelperListener interface with .NET code in both directions. IHelperListener
 * declares three callbacks that each take a PeerInfo. IHelperListenerInvoker wraps a Java object
 * implementing the interface, so managed code can call it; its static n_ methods take calls from
 * Java, find the managed implementation and forward to it. IHelperListenerImplementor is backed by
 * its own Java class: each callback from Java is wrapped in the matching EventArgs and passed to a
 * delegate field, with the sender stored at construction.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Draberia.Jmdns;

namespace Com.Draberia.Jmdns
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.draberia.jmdns']/interface[@name='HelperListener']"
	[Register ("com/draberia/jmdns/HelperListener", "", "Com.Draberia.Jmdns.IHelperListenerInvoker")]
	public interface IHelperListener : IJavaObject, IJavaPeerable
	{

		/// <summary>
		/// The Java method name and the signature "(Lcom/draberia/jmdns/PeerInfo;)V" are used
		/// verbatim by the invoker's lookups, so each member must keep its Java-side name.
		/// </summary>
		void PeerInfoAdded (global::Com.Draberia.Jmdns.PeerInfo p0);

		void PeerInfoChanged (global::Com.Draberia.Jmdns.PeerInfo p0);

		void PeerInfoRemoved (global::Com.Draberia.Jmdns.PeerInfo p0);

	}

	/// <summary>
	/// Lets managed code hold a Java object that is known only through the interface.
	/// </summary>
	[global::Android.Runtime.Register ("com/draberia/jmdns/HelperListener", DoNotGenerateAcw=true)]
	internal class IHelperListenerInvoker : global::Java.Lang.Object, IHelperListener
	{

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/draberia/jmdns/HelperListener", typeof (IHelperListenerInvoker));

		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// Returns the concrete Java class of the wrapped object rather than the interface class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get {
				return class_ref;
			}
		}

		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Global reference to the wrapped object's concrete class, owned by this instance; method
		/// IDs below are looked up on it, and Dispose releases it.
		/// </summary>
		IntPtr class_ref;

		public static IHelperListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IHelperListener> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor, so a handle whose object doesn't implement the
		/// interface raises InvalidCastException before the wrapper takes it over.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.draberia.jmdns.HelperListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Zeroing the field after deleting the reference means a second Dispose doesn't delete
			// the same global reference twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IHelperListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that would not outlive the current JNI
			// frame, so it is promoted to a global reference and the local one is freed.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_;
#pragma warning disable 0169
		static Delegate GetPeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_Handler ()
		{
			// Built once and then reused for Java calls into a managed implementation.
			if (cb_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_ == null)
				cb_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_);
			return cb_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_;
		}

		static void n_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// Finds the managed object behind the Java "this" and wraps the PeerInfo handle, both
			// without taking ownership, then calls the managed implementation.
			global::Com.Draberia.Jmdns.IHelperListener __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.IHelperListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Draberia.Jmdns.PeerInfo p0 = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.PeerInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.PeerInfoAdded (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Looked up on the first call and cached per instance. The lookup uses the capitalised
		/// name "PeerInfoAdded", which must exist on the object's class with this signature.
		/// </summary>
		IntPtr id_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_;
		public unsafe void PeerInfoAdded (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			if (id_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_ == IntPtr.Zero)
				id_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_ = JNIEnv.GetMethodID (class_ref, "PeerInfoAdded", "(Lcom/draberia/jmdns/PeerInfo;)V");
			JValue* __args = stackalloc JValue [1];
			// A null PeerInfo is passed as a null Java reference.
			__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			JNIEnv.CallVoidMethod (Handle, id_PeerInfoAdded_Lcom_draberia_jmdns_PeerInfo_, __args);
		}

		static Delegate cb_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_;
#pragma warning disable 0169
		static Delegate GetPeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_Handler ()
		{
			if (cb_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_ == null)
				cb_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_);
			return cb_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_;
		}

		static void n_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// Same forwarding as the added case, for the changed callback.
			global::Com.Draberia.Jmdns.IHelperListener __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.IHelperListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Draberia.Jmdns.PeerInfo p0 = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.PeerInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.PeerInfoChanged (p0);
		}
#pragma warning restore 0169

		IntPtr id_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_;
		public unsafe void PeerInfoChanged (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			// Cached per instance on the first call, like the added case.
			if (id_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_ == IntPtr.Zero)
				id_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_ = JNIEnv.GetMethodID (class_ref, "PeerInfoChanged", "(Lcom/draberia/jmdns/PeerInfo;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			JNIEnv.CallVoidMethod (Handle, id_PeerInfoChanged_Lcom_draberia_jmdns_PeerInfo_, __args);
		}

		static Delegate cb_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_;
#pragma warning disable 0169
		static Delegate GetPeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_Handler ()
		{
			if (cb_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_ == null)
				cb_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_);
			return cb_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_;
		}

		static void n_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// Same forwarding as the added case, for the removed callback.
			global::Com.Draberia.Jmdns.IHelperListener __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.IHelperListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Draberia.Jmdns.PeerInfo p0 = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.PeerInfo> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.PeerInfoRemoved (p0);
		}
#pragma warning restore 0169

		IntPtr id_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_;
		public unsafe void PeerInfoRemoved (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			// Cached per instance on the first call; a lookup failure surfaces here, not at
			// construction.
			if (id_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_ == IntPtr.Zero)
				id_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_ = JNIEnv.GetMethodID (class_ref, "PeerInfoRemoved", "(Lcom/draberia/jmdns/PeerInfo;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			JNIEnv.CallVoidMethod (Handle, id_PeerInfoRemoved_Lcom_draberia_jmdns_PeerInfo_, __args);
		}

	}
}

namespace Com.Draberia.Jmdns {
	/// <summary>
	/// Carries the PeerInfo from the callback unchanged; P0 is read-only after construction.
	/// </summary>
	public class PeerInfoAddedEventArgs : global::System.EventArgs
	{
		public PeerInfoAddedEventArgs (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			this.p0 = p0;
		}
		global::Com.Draberia.Jmdns.PeerInfo p0;
		public global::Com.Draberia.Jmdns.PeerInfo P0 {
			get { return p0; }
		}
	}

	public class PeerInfoChangedEventArgs : global::System.EventArgs
	{
		public PeerInfoChangedEventArgs (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			this.p0 = p0;
		}
		global::Com.Draberia.Jmdns.PeerInfo p0;
		public global::Com.Draberia.Jmdns.PeerInfo P0 {
			get { return p0; }
		}
	}

	public class PeerInfoRemovedEventArgs : global::System.EventArgs
	{
		public PeerInfoRemovedEventArgs (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			this.p0 = p0;
		}
		global::Com.Draberia.Jmdns.PeerInfo p0;
		public global::Com.Draberia.Jmdns.PeerInfo P0 {
			get { return p0; }
		}
	}

	/// <summary>
	/// The Register name gives this type its own Java class, through which Java reaches these
	/// methods.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/draberia/jmdns/HelperListenerImplementor")]
	internal sealed class IHelperListenerImplementor : global::Java.Lang.Object, IHelperListener
	{
		/// <summary>
		/// Passed as the sender of every event this object raises; set once in the constructor.
		/// </summary>
		object sender;

		/// <summary>
		/// The Java object is created through its no-argument constructor before the managed body
		/// runs; TransferLocalRef lets the base take over the returned local reference.
		/// </summary>
		public IHelperListenerImplementor (object sender) :
			base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/draberia/jmdns/HelperListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
		}

		public EventHandler<PeerInfoAddedEventArgs> PeerInfoAddedHandler;
		public void PeerInfoAdded (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			// Copying the field to a local first means a handler removed between the null check
			// and the call can't cause a null invocation. With no handler, the call from Java is
			// dropped.
			var __h = PeerInfoAddedHandler;
			if (__h != null)
				__h (sender, new PeerInfoAddedEventArgs (p0));
		}

		public EventHandler<PeerInfoChangedEventArgs> PeerInfoChangedHandler;
		public void PeerInfoChanged (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			var __h = PeerInfoChangedHandler;
			if (__h != null)
				__h (sender, new PeerInfoChangedEventArgs (p0));
		}

		public EventHandler<PeerInfoRemovedEventArgs> PeerInfoRemovedHandler;
		public void PeerInfoRemoved (global::Com.Draberia.Jmdns.PeerInfo p0)
		{
			var __h = PeerInfoRemovedHandler;
			if (__h != null)
				__h (sender, new PeerInfoRemovedEventArgs (p0));
		}

		/// <summary>
		/// True only when all three handler fields are null. The argument must not be null, because
		/// the first field read would throw NullReferenceException.
		/// </summary>
		internal static bool __IsEmpty (global::Com.Draberia.Jmdns.IHelperListenerImplementor value)
		{
			return value.PeerInfoAddedHandler == null && value.PeerInfoChangedHandler == null && value.PeerInfoRemovedHandler == null;
		}
	}
}
