/*
 * Ready callback that installs a RaveDelegate on the shared instance, then passes the id to
 * RaveUsersProxy.
 */
using Com.Dalrivel.Bfglib.Bfgreporting;

namespace Match
{
	public class RaveReadyListener : Java.Lang.Object, LorvozaRave.IRaveReadyListener
	{
		public void OnComplete(string raveId)
		{
			LorvozaRave.SharedInstance().SetDelegate(new RaveDelegate());
			RaveUsersProxy.Current.Initialize(raveId);
		}
	}
}
