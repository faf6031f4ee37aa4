using System;
using Android.Runtime;

namespace Com.Dalrivel.Bfglib.Bfgreporting {

	[Register ("com/dalrivel/bfglib/bfgreporting/lorvozaRaveAppDataKeyDelegate", "", "")]
	public partial interface ILorvozaRaveAppDataKeyDelegate : IJavaObject, IDisposable {
	}
}
