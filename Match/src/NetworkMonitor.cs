#if ANDROID
using Android.Net;
using Lime;
#endif

using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Match
{
	public class NetworkMonitor
	{
		static readonly Lazy<NetworkMonitor> instance = new Lazy<NetworkMonitor>();

		public static NetworkMonitor Instance => instance.Value;

		readonly IImplementation implementation;
		readonly Task task;
		bool? isAvailable;

		public NetworkMonitor()
		{
#if ANDROID
			implementation = new AndroidImplementation();
#endif
			task = UpdateStatusAsync();
		}

		public bool IsAvailable
		{
			get
			{
				if (!isAvailable.HasValue) {
					isAvailable = implementation.GetIsAvailable();
				}
				return isAvailable.Value;
			}
		}

		public async Task UpdateStatusAsync()
		{
			while (true) {
				await Task.Delay(1000);
				isAvailable = await Task.Run(implementation.GetIsAvailable);
			}
		}

		public void Reset()
		{
			isAvailable = null;
		}

		interface IImplementation
		{
			bool GetIsAvailable();
		}

#if ANDROID
		class AndroidImplementation : IImplementation
		{
			readonly ConnectivityManager connectivityManager;

			public AndroidImplementation()
			{
				var activity = ActivityDelegate.Instance.Activity;
				connectivityManager = (ConnectivityManager)activity.GetSystemService(Android.Content.Context.ConnectivityService);
			}

			public bool GetIsAvailable()
			{
				var networkInfo = connectivityManager.ActiveNetworkInfo;
				return networkInfo != null && networkInfo.IsConnected;
			}
		}
#endif
	}
}
