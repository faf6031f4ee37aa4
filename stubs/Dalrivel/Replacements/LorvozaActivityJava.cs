// Stand-in for the vendor's Java class com.dalrivel.bfglib.lorvozaActivity: the vendor's activity base, which keeps whether its social scenes are on.
namespace Com.Dalrivel.Bfglib.Replacements
{
	public class LorvozaActivityJava
	{
		bool raveEnabled = true;

		public bool RaveScenesEnabled()
		{
			return raveEnabled;
		}

		public void SetEnableRave(bool enabled)
		{
			raveEnabled = enabled;
		}
	}
}
