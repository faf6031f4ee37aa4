using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dalrivel.Bfglib.Bfgpurchase {

	[Register ("com/dalrivel/bfglib/bfgpurchase/PublicInventory", "", "Com.Dalrivel.Bfglib.Bfgpurchase.IPublicInventoryInvoker")]
	public partial interface IPublicInventory : IJavaObject, IDisposable {
	}

	/// <summary>
	/// Wraps Java objects of PublicInventory when they reach managed code. The interface declares
	/// no members, so the wrapper only carries the peer type and the handle.
	/// </summary>
	[global::Android.Runtime.Register ("com/dalrivel/bfglib/bfgpurchase/PublicInventory", DoNotGenerateAcw=true)]
	internal class IPublicInventoryInvoker : global::Java.Lang.Object, IPublicInventory {

		static readonly JniPeerMembers _members = new JniPeerMembers ("com/dalrivel/bfglib/bfgpurchase/PublicInventory", typeof (IPublicInventoryInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public IPublicInventoryInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}
	}
}
