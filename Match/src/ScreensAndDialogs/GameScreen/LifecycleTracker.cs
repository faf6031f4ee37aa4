using System.Runtime.CompilerServices;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// Counts what happened on one screen during its life.
	/// </summary>
	public class LifecycleTracker
	{
		static readonly ConditionalWeakTable<object, LifecycleTracker> trackers = new ConditionalWeakTable<object, LifecycleTracker>();

		public static LifecycleTracker Get(object owner)
		{
			return trackers.GetValue(owner, _ => new LifecycleTracker());
		}

		public int WaterfallActivations { get; private set; }

		public void WaterfallActivated()
		{
			WaterfallActivations++;
		}
	}
}
