// Stand-in for the vendor's utilities: the device id is made once and kept in the vendor's settings.
using System;

namespace Com.Dalrivel.Bfglib.Bfgutils
{
	public static class BfgUtils
	{
		const string Key = "bfg_udid";

		public static string BfgUDID()
		{
			var udid = BfgSettings.Get(Key) as string;
			if (string.IsNullOrEmpty(udid)) {
				udid = Guid.NewGuid().ToString("N");
				BfgSettings.Set(Key, udid);
			}
			return udid;
		}
	}
}
