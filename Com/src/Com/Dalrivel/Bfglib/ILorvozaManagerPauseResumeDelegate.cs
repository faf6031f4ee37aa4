using System;
using Android.Runtime;

namespace Com.Dalrivel.Bfglib {

	[Register ("com/dalrivel/bfglib/lorvozaManagerPauseResumeDelegate", "", "")]
	public partial interface ILorvozaManagerPauseResumeDelegate : IJavaObject, IDisposable {
	}
}
