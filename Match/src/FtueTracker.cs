/*
 * Sends first-time-user-experience steps as analytics events, but only while the intro has not
 * been shown. Each step gets a lowercase name, an order number, and the seconds elapsed since the
 * previous step. The stopwatch restarts after every event. One payload array is built on first
 * use; after that its timing group is updated in place, so every event reuses the same group
 * objects.
 */
using System;
using System.Diagnostics;
using Match.Statistics;

namespace Match
{
	public class FtueTracker
	{
		public enum Screen
		{
			Main, 
			Options, 
			Name, 
			Help, 
			Language, 
			Credits, 
			Purchases_Restore, 
			No_Internet, 
			Purchases_Unavailable, 
			Intro_Scene_1, 
			Intro_Scene_Ratatouille, 
			Intro_Scene_2, 
			Cookbook_Name, 
			Cookbook_Ratatouille
		}

		public enum Action
		{
			Tap_Play, 
			Tap_Connect, 
			Tap_Options, 
			Drag_Sounds, 
			Drag_Music, 
			Drag_Voice, 
			Tap_Change_Name, 
			Tap_Help, 
			Tap_Notifications, 
			Tap_Language, 
			Tap_Support, 
			Tap_Credits, 
			Tap_Terms, 
			Tap_Restore_Purchases, 
			Tap_Privacy, 
			Tap_Close, 
			Tap_Name, 
			Tap_Accept, 
			Tap_Next, 
			Tap_Previous, 
			Drag_Text, 
			Tap_Ok, 
			Tap_Screen
		}

		/// <summary>
		/// Lazy creates the stopwatch unstarted on the first Log, so the first step reports 0
		/// seconds. Each Restart then times the gap to the next step.
		/// </summary>
		private readonly Lazy<Stopwatch> stopwatch = new Lazy<Stopwatch>();
		private StatGroup[] payload;
		/// <summary>
		/// Step counter: order starts at 1 and rises only for steps logged while active.
		/// </summary>
		private int count = 0;
		private static readonly Lazy<FtueTracker> instance = new Lazy<FtueTracker>();

		public static bool IsActive
		{
			get
			{
				return !The.Progress.IntroShown;
			}
		}

		public static FtueTracker Instance
		{
			get
			{
				return instance.Value;
			}
		}

		public void Log(Action action)
		{
			Log(action.ToString().ToLower());
		}

		public void Log(Screen screen)
		{
			Log("screen_" + screen.ToString().ToLower());
		}

		/// <summary>
		/// Produces names such as level_&lt;city&gt;_3_2, with the whole string lowercased.
		/// </summary>
		public void Log(City city, int level, int board)
		{
			Log(string.Format("level_{0}_{1}_{2}", city, level, board).ToLower());
		}

		public void Log(City city, int level)
		{
			Log(string.Format("level_{0}_{1}", city, level).ToLower());
		}

		public void Log(string ftueStep)
		{
			if (IsActive)
			{
				var sw = stopwatch.Value;
				var seconds = (int)sw.Elapsed.TotalSeconds;
				var order = ++count;
				var payload = GetPayload(seconds, order);
				Kontagent.FireEvent(Kontagent.Category.Ftue, string.Empty, ftueStep, Kontagent.StatsAction.Start, 0, payload);
				sw.Restart();
			}
		}

		public FtueTracker()
		{
		}

		private StatGroup[] GetPayload(int seconds, int order)
		{
			if (payload == null)
			{
				// The timing group must stay at index 2, because later calls cast that slot to
				// update it in place.
				payload = new StatGroup[] { 
					new GroupStandard(), 
					new GroupAbTest(), 
					new GroupCtr(seconds, order)
				};
			}
			else
			{
				((GroupCtr)payload[2]).Set(seconds, order);
			}
			return payload;
		}
	}
}
