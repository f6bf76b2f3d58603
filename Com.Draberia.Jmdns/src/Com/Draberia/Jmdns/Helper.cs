/*
 * Exposes a Java Helper class to .NET through JNI, converting strings, lists and object handles at
 * the boundary. Calls run in two directions. Managed callers invoke Java through the shared static
 * _members, which looks up each method by its "name.signature" string. When Java calls a virtual
 * method on an instance backed by a managed subclass, the runtime asks a Get...Handler method for
 * a cached delegate to the matching n_ method, and that method forwards to the managed override.
 * Start passes a listener's existing handle to Java, and Start and Stop both return a Java string
 * as a managed string.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;
using Com.Draberia.Jmdns;

namespace Com.Draberia.Jmdns
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']"
	[global::Android.Runtime.RegisterAttribute("com/draberia/jmdns/Helper", DoNotGenerateAcw=true)]
	public class Helper : global::Java.Lang.Object
	{
		/// <summary>
		/// Shared by every instance: holds the Java class reference and resolves and caches method
		/// IDs by the "name.signature" keys used in each call below.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/draberia/jmdns/Helper", typeof (Helper));

		/// <summary>
		/// Raw JNI handle of the Java class; "new" hides the inherited member of the same name.
		/// </summary>
		internal static new IntPtr class_ref {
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
		/// Together with ThresholdType, lets the runtime tell whether an instance is exactly Helper
		/// or a managed subclass when it dispatches calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer says how ownership of the passed
		/// reference is handled.
		/// </summary>
		protected Helper (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']/constructor[@name='Helper' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe Helper () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a Java object is already bound to this wrapper, another must not be created, or
			// the wrapper would drop its existing peer.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Creation is split so that SetHandle binds the new local reference to this
				// wrapper before FinishCreateInstance completes Java construction; GetType() lets
				// a managed subclass be created as its own Java class.
				var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		/// <summary>
		/// Created at most once on first request and then reused; the Register attribute on
		/// IsStarted names GetIsStartedHandler as its source.
		/// </summary>
		static Delegate cb_isStarted;
#pragma warning disable 0169
		static Delegate GetIsStartedHandler ()
		{
			if (cb_isStarted == null)
				cb_isStarted = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsStarted);
			return cb_isStarted;
		}

		/// <summary>
		/// Finds the managed peer for the Java "this" without taking ownership of the reference,
		/// then reads the virtual property, so a managed override supplies the answer Java
		/// receives.
		/// </summary>
		static bool n_IsStarted (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Draberia.Jmdns.Helper __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.Helper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsStarted;
		}
#pragma warning restore 0169

		static Delegate cb_getListOfPeers;
#pragma warning disable 0169
		static Delegate GetGetListOfPeersHandler ()
		{
			if (cb_getListOfPeers == null)
				cb_getListOfPeers = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetListOfPeers);
			return cb_getListOfPeers;
		}

		/// <summary>
		/// Converts whatever IList&lt;string&gt; the managed property returns into a local JNI list
		/// reference for Java to use as its result.
		/// </summary>
		static IntPtr n_GetListOfPeers (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Draberia.Jmdns.Helper __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.Helper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__this.ListOfPeers);
		}
#pragma warning restore 0169


		public virtual unsafe bool IsStarted {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']/method[@name='isStarted' and count(parameter)=0]"
			[Register ("isStarted", "()Z", "GetIsStartedHandler")]
			get {
				// Invoked virtually, so an override in a Java subclass is honoured.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod ("isStarted.()Z", this, null);
			}
		}

		public virtual unsafe global::System.Collections.Generic.IList<string> ListOfPeers {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']/method[@name='getListOfPeers' and count(parameter)=0]"
			[Register ("getListOfPeers", "()Ljava/util/ArrayList;", "GetGetListOfPeersHandler")]
			get {
				// Java returns an ArrayList; TransferLocalRef lets the wrapper take over and
				// release that local reference. Each read of the property makes a new call into
				// Java.
				return global::Android.Runtime.JavaList<string>.FromJniHandle (_members.InstanceMethods.InvokeVirtualObjectMethod ("getListOfPeers.()Ljava/util/ArrayList;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']/method[@name='isThisMyIpAddress' and count(parameter)=1 and parameter[1][@type='java.net.InetAddress']]"
		[Register ("isThisMyIpAddress", "(Ljava/net/InetAddress;)Z", "")]
		public static unsafe bool IsThisMyIpAddress (global::Java.Net.InetAddress p0)
		{
			// Static call: no instance is needed. The key must match the Java name and signature
			// exactly, or the lookup fails.
			const string __id = "isThisMyIpAddress.(Ljava/net/InetAddress;)Z";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null address becomes a null Java reference; the result is whatever the Java method
			// returns for it.
			__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, __args);
			return __rm;
		}

		/// <summary>
		/// The long name carries the full JNI signature, so each overload of start gets its own
		/// cached delegate.
		/// </summary>
		static Delegate cb_start_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetStart_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_start_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_ == null)
				cb_start_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, int, IntPtr, IntPtr, bool, IntPtr, IntPtr, IntPtr>) n_Start_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_);
			return cb_start_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the five Java string arguments to managed strings and the listener handle to
		/// its managed peer, then calls the virtual Start so an override runs; the int and bool
		/// arrive as plain values. The managed result goes back to Java as a new Java string.
		/// </summary>
		static IntPtr n_Start_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, int p2, IntPtr native_p3, IntPtr native_p4, bool p5, IntPtr native_p6, IntPtr native_p7)
		{
			global::Com.Draberia.Jmdns.Helper __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.Helper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = global::Android.Runtime.JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			string p3 = global::Android.Runtime.JNIEnv.GetString (native_p3, JniHandleOwnership.DoNotTransfer);
			global::Com.Draberia.Jmdns.IHelperListener p4 = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.IHelperListener> (native_p4, JniHandleOwnership.DoNotTransfer);
			string p6 = global::Android.Runtime.JNIEnv.GetString (native_p6, JniHandleOwnership.DoNotTransfer);
			string p7 = global::Android.Runtime.JNIEnv.GetString (native_p7, JniHandleOwnership.DoNotTransfer);
			string __ret = __this.Start (p0, p1, p2, p3, p4, p5, p6, p7);
			return global::Android.Runtime.JNIEnv.NewString (__ret);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']/method[@name='start' and count(parameter)=8]"
		[Register ("start", "(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;Lcom/draberia/jmdns/HelperListener;ZLjava/lang/String;Ljava/lang/String;)Ljava/lang/String;", "GetStart_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Lcom_draberia_jmdns_HelperListener_ZLjava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe string Start (string p0, string p1, int p2, string p3, global::Com.Draberia.Jmdns.IHelperListener p4, bool p5, string p6, string p7)
		{
			const string __id = "start.(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;Lcom/draberia/jmdns/HelperListener;ZLjava/lang/String;Ljava/lang/String;)Ljava/lang/String;";
			// Each managed string becomes a new local Java string reference. The finally block
			// deletes all five whether the call returns or throws, so repeated calls don't fill
			// the JNI local reference table.
			IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
			IntPtr native_p1 = global::Android.Runtime.JNIEnv.NewString (p1);
			IntPtr native_p3 = global::Android.Runtime.JNIEnv.NewString (p3);
			IntPtr native_p6 = global::Android.Runtime.JNIEnv.NewString (p6);
			IntPtr native_p7 = global::Android.Runtime.JNIEnv.NewString (p7);
			try {
				// Slots must follow the signature order: string, string, int, string, listener,
				// boolean, string, string. A mismatch passes wrong types to Java.
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue (native_p0);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue (p2);
				__args [3] = new JniArgumentValue (native_p3);
				// The listener's own handle is passed without a new reference, so it has no entry
				// in the cleanup below; a null listener becomes a Java null.
				__args [4] = new JniArgumentValue (p4 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p4).Handle);
				__args [5] = new JniArgumentValue (p5);
				__args [6] = new JniArgumentValue (native_p6);
				__args [7] = new JniArgumentValue (native_p7);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// TransferLocalRef releases the returned local reference once it has been copied
				// into a managed string.
				return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p1);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p3);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p6);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p7);
			}
		}

		static Delegate cb_stop;
#pragma warning disable 0169
		static Delegate GetStopHandler ()
		{
			// Same lazy pattern as the other handlers; the Register attribute on Stop names this
			// method.
			if (cb_stop == null)
				cb_stop = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Stop);
			return cb_stop;
		}

		static IntPtr n_Stop (IntPtr jnienv, IntPtr native__this)
		{
			// Runs the managed Stop, which may be overridden, and hands Java a new Java string
			// holding the result.
			global::Com.Draberia.Jmdns.Helper __this = global::Java.Lang.Object.GetObject<global::Com.Draberia.Jmdns.Helper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string __ret = __this.Stop ();
			return global::Android.Runtime.JNIEnv.NewString (__ret);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper']/method[@name='stop' and count(parameter)=0]"
		[Register ("stop", "()Ljava/lang/String;", "GetStopHandler")]
		public virtual unsafe string Stop ()
		{
			const string __id = "stop.()Ljava/lang/String;";
				// No arguments are passed, so no temporary references need cleanup; GetString
				// releases the returned local reference.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper.HelperServiceListener']"
		[global::Android.Runtime.RegisterAttribute ("com/draberia/jmdns/Helper$HelperServiceListener", DoNotGenerateAcw=true)]
		public class HelperServiceListener : global::Java.Lang.Object
		{
			/// <summary>
			/// Keyed by the nested class's JNI name with '$', which is separate from the outer
			/// class's _members.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/draberia/jmdns/Helper$HelperServiceListener", typeof (HelperServiceListener));

			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {
					return _members;
				}
			}

			protected override IntPtr ThresholdClass {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			protected override global::System.Type ThresholdType {
				get {
					return _members.ManagedPeerType;
				}
			}

			protected HelperServiceListener (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.draberia.jmdns']/class[@name='Helper.HelperServiceListener']/constructor[@name='Helper.HelperServiceListener' and count(parameter)=2 and parameter[1][@type='com.draberia.jmdns.Helper'] and parameter[2][@type='com.draberia.jmdns.HelperListener']]"
			[Register (".ctor", "(Lcom/draberia/jmdns/Helper;Lcom/draberia/jmdns/HelperListener;)V", "")]
			public unsafe HelperServiceListener (global::Com.Draberia.Jmdns.Helper __self, global::Com.Draberia.Jmdns.IHelperListener p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// The first parameter type comes from the JNI name of the enclosing managed type,
				// so the signature reads "(L<Helper's JNI
				// name>;Lcom/draberia/jmdns/HelperListener;)V". The string is built even when the
				// early return below skips creation.
				string __id = "(L" + global::Android.Runtime.JNIEnv.GetJniName (GetType ().DeclaringType) + ";Lcom/draberia/jmdns/HelperListener;)V";

				if (Handle != IntPtr.Zero)
					return;

				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					// A null __self or p1 is passed to the Java constructor as a null reference.
					__args [0] = new JniArgumentValue ((__self == null) ? IntPtr.Zero : ((global::Java.Lang.Object) __self).Handle);
					__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
					var __rm = _members.InstanceMethods.StartCreateInstance (__id, GetType (), __args);
					SetHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
				} finally {
				}
			}

		}
	}
}
