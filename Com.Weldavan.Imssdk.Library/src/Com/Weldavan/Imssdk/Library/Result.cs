/*
 * Managed binding for the Java class com/weldavan/imssdk/library/Result. It declares the nested
 * ResultListener interface and ties the type to JNI, and every class lookup goes through the
 * shared _members table. The only constructor wraps an existing Java reference, so managed code
 * gets instances of this type only from Java.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Weldavan.Imssdk.Library {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='Result']"
	[global::Android.Runtime.Register ("com/weldavan/imssdk/library/Result", DoNotGenerateAcw=true)]
	public partial class Result : global::Java.Lang.Object {

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.weldavan.imssdk.library']/interface[@name='Result.ResultListener']"
		[Register ("com/weldavan/imssdk/library/Result$ResultListener", "", "Com.Weldavan.Imssdk.Library.Result/IResultListenerInvoker")]
		public partial interface IResultListener : IJavaObject, IDisposable, IJavaPeerable {
		}

		/// <summary>
		/// Resolves the Java class by its JNI name and caches member lookups for this type;
		/// class_ref, JniPeerMembers, ThresholdClass and ThresholdType all read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/weldavan/imssdk/library/Result", typeof (Result));
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The runtime calls this when a Java object of this class crosses into managed code;
		/// transfer decides whether the wrapper takes ownership of the given reference or leaves it
		/// with the caller.
		/// </summary>
		protected Result (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	}
}
