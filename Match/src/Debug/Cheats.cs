/*
 * Holds the global debug-cheat state and builds the in-game debug menu. ProcessCheatKeys is meant
 * to be called every frame: when cheats are enabled, F1 or a fourth touch opens the menu, or hides
 * it if it is already open. The menu's items change the debug-info flags and save them to
 * application data, and they also move the debug-info overlay's offset. currentMenu links ShowMenu
 * to the menu's Hidden handler, so at most one menu exists at a time. The key and touch helpers
 * return false whenever cheats are disabled.
 */
using System;
using Lime;
using RainbowDash;
using Match.Testing.Flow;

namespace Match.Debug
{
	public static class Cheats
	{
		/// <summary>
		/// Non-null only while a menu is shown; the Hidden handler set up in ShowMenu clears it
		/// again.
		/// </summary>
		private static RainbowDash.Menu currentMenu;
		/// <summary>
		/// Bit flags: most menu items XOR in a single flag, while Off, Testing and Full replace the
		/// whole value.
		/// </summary>
		public static DebugInfoMode DebugInfoMode;

		private static Vector2 debugInfoOffset;
		/// <summary>
		/// The raw offset that the menu edits, plus 80 units downward on iPhone X. For example, a
		/// raw offset of (256, 0) reads as (256, 0) + 80·Down there.
		/// </summary>
		public static Vector2 DebugInfoOffset => debugInfoOffset + (Toolbox.IsIPhoneX() ? 80 * Vector2.Down : Vector2.Zero);

		public static bool IsDebugInfoVisible;

		public static int FakeStuckFriendsCount { get; set; }

		private static WindowInput Input => The.Window.Input;
		public static bool Enabled => Globals.CheatsEnabled;

		public static void Initialize()
		{
		}

		public static void ProcessCheatKeys()
		{
			if (Enabled) {
				// Touch index 3 is a fourth finger, so opening the menu by touch takes four
				// fingers on screen.
				if (Input.WasKeyPressed(Key.F1) || Input.WasTouchBegan(3)) {
					// The touch is consumed so the game does not also handle it this frame.
					Input.ConsumeKey(Key.Touch0);
					if (currentMenu == null) {
						ShowMenu();
					} else {
						currentMenu.Hide();
					}
				}
			}
		}

		public static bool WasKeyPressed(Key key) => Enabled && Input.WasKeyPressed(key);

		public static bool IsKeyPressed(Key key) => Enabled && Input.IsKeyPressed(key);

		/// <summary>
		/// True only on a frame where all three fingers are down and at least one of them has just
		/// landed. Holding three fingers therefore fires once, not on every frame.
		/// </summary>
		public static bool WasTripleTouch() =>
			Enabled && IsTripleTouch() && (Input.WasTouchBegan(0) || Input.WasTouchBegan(1) || Input.WasTouchBegan(2));

		public static bool IsTripleTouch() =>
			Enabled && Input.IsTouching(0) && Input.IsTouching(1) && Input.IsTouching(2);

		private static void AdvanceTimeCheat(TimeSpan time)
		{
			TimeServer.AdvanceTimeCheat(time);
		}

		public static void ShowMenu()
		{
			// Returning early keeps a second menu from stacking on an open one.
			if (currentMenu != null) {
				return;
			}
			// Dialog.Top is dereferenced further down when the dialog's own items are filled in,
			// so no menu is built without a top dialog.
			if (Dialog.Top == null) {
				return;
			}
			if (Driver.isGuiShown) {
				Driver.HideTestsScene();
			}
			var menu = new RainbowDash.Menu(The.World, 40);
			var s = menu.Section();

			// Each item below writes the new mode to ApplicationData and saves it at once, so the
			// choice lasts across restarts.
			s.Item("Off", () => {
				DebugInfoMode = DebugInfoMode.None;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("FPS", () => {
				DebugInfoMode ^= DebugInfoMode.FPS;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Frame Delta Graph", () => {
				DebugInfoMode ^= DebugInfoMode.FrameDeltaGraph;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Memory", () => {
				DebugInfoMode ^= DebugInfoMode.Memory;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Widgets", () => {
				DebugInfoMode ^= DebugInfoMode.Widgets;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Time", () => {
				DebugInfoMode ^= DebugInfoMode.Time;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Screen", () => {
				DebugInfoMode ^= DebugInfoMode.Screen;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Sounds", () => {
				DebugInfoMode ^= DebugInfoMode.Sounds;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Android Violations", () => {
				DebugInfoMode ^= DebugInfoMode.AndroidViolations;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Testing", () => {
				DebugInfoMode = DebugInfoMode.Testing;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			s.Item("Full", () => {
				DebugInfoMode = DebugInfoMode.Full;
				The.ApplicationData.DebugInfoMode = DebugInfoMode;
				The.ApplicationData.Save();
			});
			// Both divisions are in integer arithmetic and come out exact: 256 and 192.
			const float xOffsetDelta = 1280 / 5; // 5 is number of columns
			const float yOffsetDelta = 1152 / 6; // 6 is number of rows
			s.Item("-", () => { debugInfoOffset.X -= xOffsetDelta; });
			// The label shows the effective offset, which includes the iPhone X shift. Tapping the
			// label resets only the raw X to 0.
			var oxItem = s.Item("X:" + DebugInfoOffset.X, () => { debugInfoOffset.X = 0; } );
			// Refreshes the label every frame so it follows changes made by the "-" and "+" items.
			menu.Root.Updating += (float dt) => oxItem.Text = "X:" + DebugInfoOffset.X;
			s.Item("+", () => { debugInfoOffset.X += xOffsetDelta; });
			s.Item("-", () => { debugInfoOffset.Y -= yOffsetDelta; });
			var oyItem = s.Item("Y:" + DebugInfoOffset.Y, () => { debugInfoOffset.Y = 0; } );
			menu.Root.Updating += (float dt) => oyItem.Text = "Y:" + DebugInfoOffset.Y;
			s.Item("+", () => { debugInfoOffset.Y += yOffsetDelta; });
			Dialog.Top.FillDebugMenuItems(menu);
			Toolbox.AddDebugInfoMenu(menu);
			GraphicQuality.FillDebugMenuItems(menu);
			ABTesting.FillDebugMenuItems(menu);
			s = menu.Section("Test downloading screen");
			// Adds one item per City value, so the menu grows with the enum.
			foreach (var city in Make.ListOfEnum<City>()) {
				s.Item(city.ToString(), () => new TransitionChapters(city, true));
			}
			menu.Show();
			currentMenu = menu;
			// Clearing currentMenu lets the next F1 open a fresh menu. Focus then goes back to
			// whichever dialog is on top, if there is one.
			menu.Hidden += () => {
				currentMenu = null;
				Dialog.Top?.Root.SetFocus();
			};
		}
	}
}
