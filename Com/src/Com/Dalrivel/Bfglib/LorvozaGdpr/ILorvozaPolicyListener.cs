using System;
using Android.Runtime;

namespace Com.Dalrivel.Bfglib.LorvozaGdpr {

	[Register ("com/dalrivel/bfglib/lorvozaGdpr/lorvozaPolicyListener", "", "")]
	public partial interface ILorvozaPolicyListener : IJavaObject, IDisposable {

		[Register ("onPoliciesCompleted", "()V", "")]
		void OnPoliciesCompleted ();

		[Register ("willShowPolicies", "()V", "")]
		void WillShowPolicies ();
	}

	/// <summary>
	/// Turns the Java listener's calls into the PoliciesCompleted and WillShowPolicies events of
	/// LorvozaManager; sender is the manager that created it.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/dalrivel/bfglib/lorvozaGdpr/lorvozaPolicyListenerImplementor")]
	internal sealed partial class ILorvozaPolicyListenerImplementor : global::Java.Lang.Object, ILorvozaPolicyListener {

		object sender;

		public ILorvozaPolicyListenerImplementor (object sender)
		{
			this.sender = sender;
		}

		public EventHandler OnPoliciesCompletedHandler;

		public void OnPoliciesCompleted ()
		{
			// If no handler is attached, the Java callback is dropped without error.
			OnPoliciesCompletedHandler?.Invoke (sender, EventArgs.Empty);
		}

		public EventHandler WillShowPoliciesHandler;

		public void WillShowPolicies ()
		{
			WillShowPoliciesHandler?.Invoke (sender, EventArgs.Empty);
		}

		/// <summary>
		/// Returns true only when both handlers are null. One attached handler is enough to count
		/// as not empty.
		/// </summary>
		internal static bool __IsEmpty (ILorvozaPolicyListenerImplementor value)
		{
			return value.OnPoliciesCompletedHandler == null && value.WillShowPoliciesHandler == null;
		}
	}
}
