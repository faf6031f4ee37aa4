// Stand-in for the vendor's Java class com.dalrivel.bfglib.lorvozaManager: initialization (crash reporting, the social layer), the activities it was given, policy consent, and its support, terms and privacy pages as on a device with no network.
using System.Collections.Generic;
using Android.App;
using Android.OS;
using CO.Ravesocial.Sdk;
using Com.Dalrivel.Bfglib.LorvozaGdpr;

namespace Com.Dalrivel.Bfglib.Replacements
{
	/// <summary>
	/// There is no policy dialog to show, so the policies count as completed once the manager is
	/// initialized: a listener added before that is told then, one added after is told at once.
	/// A policy control is accepted only when it was accepted through AcceptPolicyControl; the
	/// answers are kept in the vendor's settings. The support, terms and privacy pages are web
	/// pages: with no network each is only logged as the page that could not be shown.
	/// </summary>
	public class LorvozaManagerJava
	{
		const string PolicyKeyPrefix = "policy_control_";

		static readonly LorvozaManagerJava instance = new LorvozaManagerJava();

		static readonly object sync = new object();
		static readonly List<ILorvozaPolicyListener> policyListeners = new List<ILorvozaPolicyListener>();
		static readonly List<Activity> activities = new List<Activity>();
		static bool initialized;

		public static void InitializeWithActivity(Activity activity, Bundle savedInstanceState)
		{
			ILorvozaPolicyListener[] listeners;
			lock (sync) {
				if (activity != null) {
					AppStorage.Context = activity.ApplicationContext ?? activity;
				}
				listeners = initialized ? new ILorvozaPolicyListener[0] : policyListeners.ToArray();
				initialized = true;
			}
			Com.Crashlytics.Android.Crashlytics.Start();
			RaveSocial.Initialize(AppStorage.Context);
			LorvozaRaveJava.SharedInstance().RaveReady();
			foreach (var listener in listeners) {
				listener.OnPoliciesCompleted();
			}
		}

		public static bool IsInitialized()
		{
			lock (sync) {
				return initialized;
			}
		}

		public static void ActivityCreated(Activity activity)
		{
			lock (sync) {
				if (activity != null && !activities.Contains(activity)) {
					activities.Add(activity);
				}
			}
		}

		public static void AddPolicyListener(ILorvozaPolicyListener listener)
		{
			bool completed;
			lock (sync) {
				if (listener == null || policyListeners.Contains(listener)) {
					return;
				}
				policyListeners.Add(listener);
				completed = initialized;
			}
			if (completed) {
				listener.OnPoliciesCompleted();
			}
		}

		public static bool DidAcceptPolicyControl(string control)
		{
			return BfgSettings.Get(PolicyKeyPrefix + control) as string == "true";
		}

		/// <summary>
		/// Records the player's answer for one policy control (what a policy dialog would do).
		/// </summary>
		public static void AcceptPolicyControl(string control, bool accepted)
		{
			BfgSettings.Set(PolicyKeyPrefix + control, accepted ? "true" : "false");
		}

		public static LorvozaManagerJava SharedInstance()
		{
			return instance;
		}

		public void ShowSupport() => ShowPage("support");

		public void ShowTerms() => ShowPage("terms of service");

		public void ShowPrivacy() => ShowPage("privacy policy");

		static void ShowPage(string page)
		{
			BfgLog.D("lorvozaManager", "no network connection: the " + page + " page is not shown");
		}
	}
}
