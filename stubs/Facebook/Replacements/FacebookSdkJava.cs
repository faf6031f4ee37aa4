// Stand-in for the Facebook SDK's Java class com.facebook.FacebookSdk: it keeps the context it was initialized with and the data-use limit.
using System.Runtime.CompilerServices;
using Android.Content;
using Java.Interop;

namespace Xamarin.Facebook.Replacements
{
	public static class FacebookSdkJava
	{
		static readonly object sync = new object();
		static Context applicationContext;
		static bool limitEventAndDataUsage;

		public static void SdkInitialize(Context context)
		{
			lock (sync) {
				applicationContext = context?.ApplicationContext ?? context;
			}
		}

		public static void SetLimitEventAndDataUsage(Context context, bool limit)
		{
			lock (sync) {
				limitEventAndDataUsage = limit;
			}
		}

		public static bool GetLimitEventAndDataUsage(Context context)
		{
			lock (sync) {
				return limitEventAndDataUsage;
			}
		}
	}

	public static class JavaClasses
	{
		[ModuleInitializer]
		internal static void RegisterOnLoad()
		{
			Register();
		}

		public static void Register()
		{
			JavaReplacements.Register("com/facebook/FacebookSdk", typeof(FacebookSdkJava));
		}
	}
}
