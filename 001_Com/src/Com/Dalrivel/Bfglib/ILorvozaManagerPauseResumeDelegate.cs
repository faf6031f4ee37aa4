using System;
using Android.Runtime;

namespace Com.Dalrivel.Bfglib {

	[Register ("com/dalrivel/bfglib/lorvozaManagerPauseResumeDelegate", "", "Com.Dalrivel.Bfglib.ILorvozaManagerPauseResumeDelegateInvoker")]
	public partial interface ILorvozaManagerPauseResumeDelegate : IJavaObject, IDisposable {
	}
}
