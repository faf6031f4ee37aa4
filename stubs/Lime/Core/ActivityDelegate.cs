// Stand-in for the Lime engine: the Android host layer (activity lifecycle to the window and to listeners).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Lime
{
	/// <summary>
	/// Takes the activity's lifecycle calls: resume and pause activate and deactivate the window,
	/// destroy closes it, and each call is passed on to the listeners. The frames themselves come from
	/// the host (<see cref="RunFrame"/>).
	/// </summary>
	public class ActivityDelegate
	{
		public class BackButtonEventArgs : EventArgs
		{
			public bool Handled { get; set; }
		}

		public delegate void ActivityResultDelegate(int requestCode, Result resultCode, Intent data);

		private readonly Action onCreate;

		public static ActivityDelegate Instance { get; private set; }

		internal bool IsResumed { get; private set; }

		public Activity Activity { get; private set; }
		public View GameView { get; private set; }

		public event Action<Activity, Bundle> Created;
		public event Action<Activity> Started;
		public event Action<Activity> Resumed;
		public event Action<Activity> Paused;
		public event Action<Activity> Stopped;
		public event Action<Activity> Destroying;
		public event ActivityResultDelegate ActivityResult;
		public event Action<BackButtonEventArgs> BackPressed;
		public event Action<Android.Content.Res.Configuration> ConfigurationChanged;
		public event Action LowMemory;

		public ActivityDelegate(Action onCreate = null)
		{
			this.onCreate = onCreate;
			Instance = this;
		}

		public void OnCreate(Activity activity, Bundle bundle)
		{
			Activity = activity;
			GameView = new View();
			onCreate?.Invoke();
			Created?.Invoke(activity, bundle);
		}

		public void OnStart() => Started?.Invoke(Activity);

		public void OnResume()
		{
			IsResumed = true;
			(Window.Current as Window)?.Activate();
			Resumed?.Invoke(Activity);
		}

		public void OnPause()
		{
			IsResumed = false;
			(Window.Current as Window)?.Deactivate();
			Paused?.Invoke(Activity);
		}

		public void OnStop() => Stopped?.Invoke(Activity);

		public void OnDestroy()
		{
			Destroying?.Invoke(Activity);
			(Window.Current as Window)?.Close();
		}

		/// <summary>
		/// The back button: listeners may handle it; when none does, the activity finishes.
		/// </summary>
		public void OnBackPressed()
		{
			var args = new BackButtonEventArgs();
			BackPressed?.Invoke(args);
			if (!args.Handled) {
				Activity?.Finish();
			}
		}

		public void OnActivityResult(int requestCode, Result resultCode, Intent data) => ActivityResult?.Invoke(requestCode, resultCode, data);

		public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) => ConfigurationChanged?.Invoke(newConfig);

		public void OnLowMemory() => LowMemory?.Invoke();

		/// <summary>
		/// One frame of the game loop (see <see cref="Window.RunFrame"/>).
		/// </summary>
		public void RunFrame(float delta) => (Window.Current as Window)?.RunFrame(delta);
	}
}
