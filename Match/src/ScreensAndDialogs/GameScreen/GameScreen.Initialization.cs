/*
 * Supports setting up and running the game screen: it defers actions until initialization
 * finishes, runs the init coroutine synchronously, and builds a cheat overlay of spawnable items.
 * It also holds static tables for booster bonuses, final-cascade bonuses, blast order and victory
 * voice lines. Smaller helpers show warnings, filter marble strings, scale a rotation animation,
 * pick a bonus icon, spend a selected booster and test the low-moves highlight. Most helpers read
 * shared screen state such as board, Boosters, TurnsLeft and state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Statistics;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		private class FinalPowerUpHintData
		{
			public PowerUpType Type;
			public IntVector2 CellPos;
		}

		/// <summary>
		/// Queues a coroutine on the world task list rather than running the action directly, so
		/// the action runs only after WaitForInitialization's wait has ended.
		/// </summary>
		public void DoAfterInitialization(Action action)
		{
			The.World.Tasks.Add(DoAfterGameScreenInitializationTask(action));
		}

		public IEnumerator<object> DoAfterGameScreenInitializationTask(Action action)
		{
			yield return WaitForInitialization();
			action.SafeInvoke();
		}

		/// <summary>
		/// Advances InitTask with zero elapsed time until it completes, so this returns only once
		/// initialization is done; every step of InitTask must be able to finish without real time
		/// passing.
		/// </summary>
		public void Initialize()
		{
			var task = new Task(InitTask);
			while (!task.Completed) {
				task.Advance(0);
			}
		}

		/// <summary>
		/// Draws one row per distinct allowed item kind, with one icon for each occurrence of that
		/// kind in AllowedItems. For example, AllowedItems [A, A, B] gives row A at y=50 with icons
		/// at x=50 and x=150, and row B at y=150 with one icon at x=50.
		/// </summary>
		private void ShowSpawnsCheat()
		{
			var rootFrame = new Frame()
			{
				Id = "_Spawns_Display_Cheat_",
				Pivot = Vector2.Zero,
				Position = Vector2.Zero,
				Layer = 36,
				Scale = Vector2.One * 0.5f,
			};
			Root.PushNode(rootFrame);
			var y = 50f;
			foreach (var itemkind in new HashSet<ItemKind>(board.AllowedItems)) {
				Lime.ITexture texture;
				Vector2 size;
				board.GetItemTextureAndSize(new Item { kind = itemkind }, out texture, out size, Board.MarbleTextureType.OnlyItem);
				var n = board.AllowedItems.Count(k => k == itemkind);
				for (var i = 0; i < n; i++) {
					var image = new Image() {
						Pivot = Vector2.Half,
						Size = size,
						Texture = texture,
						Position = new Vector2(50 + i * 100, y)
					};
					rootFrame.PushNode(image);
					var backImage = new Image() {
						Pivot = Vector2.Half,
						Size = Vector2.One * 100,
						Color = Color4.Black,
						Position = image.Position,
					};
					rootFrame.AddNode(backImage);
				}
				y += 100;
			}
		}


		private static string lastWoodyStartAnimation = null;
		/// <summary>
		/// Maps each booster to the bonus items it grants; Kites grants three kites.
		/// </summary>
		private static Dictionary<BoosterType, ItemKind[]> bonusesForBoosters = new Dictionary<BoosterType, ItemKind[]> {
			{ BoosterType.Lightning, new ItemKind[] { ItemKind.ItemFlashBombKind} },
			{ BoosterType.Energy, new ItemKind[] { ItemKind.AreaBomb, ItemKind.HorizontalBomb, ItemKind.VerticalBomb} },
			{ BoosterType.Kites, new ItemKind[] { ItemKind.Kite, ItemKind.Kite, ItemKind.Kite}},
		};

		/// <summary>
		/// Ten bonus kinds, listed in a fixed order, for the final cascade.
		/// </summary>
		private static ItemKind[] FinalCascadeBonuses = new [] { 
			ItemKind.ItemFlashBombKind, ItemKind.Kite, ItemKind.AreaBomb, ItemKind.Kite,
			ItemKind.AreaBomb, ItemKind.HorizontalBomb, ItemKind.Kite,
			ItemKind.AreaBomb, ItemKind.Kite, ItemKind.VerticalBomb };
		private static ItemKind[] blastOrder = { ItemKind.Kite, ItemKind.ItemFlashBombKind, ItemKind.HorizontalBomb, ItemKind.VerticalBomb, ItemKind.AreaBomb };

		class WoodyStateDesc
		{
			public string[] StartActions;
			public string[] EndActions;
			public string IdleLoop;
			public string[] IdleActions;
			public float IdleActionsDelayMin;
			public float IdleActionsDelayMax;
		}

		class Claw
		{
			public Model3D Root;
			public Vector2 PosOnBoard;
			public float Height;
			public bool Visible;

			public Node3D Shadow;
			public Widget ShadowInnerRoot;

			public Node3D GrabberBone;

			public Node3D Item;
			public Vector3 ItemPositionInClaw;
			public Item ClawItem;

			/// <summary>
			/// Write-only setter that applies the negated value as yaw.
			/// </summary>
			public float Rotation {
				set { Root.Rotation = Quaternion.CreateFromYawPitchRoll(value * -1, 0, 0); }
			}
		}

		/// <summary>
		/// Four groups of voice clip paths, with two or three clips per group.
		/// </summary>
		private static string[][] WoodyVictoryVoices = new string[][] {
			new string[] { "Cheering/Woody/Woody_Congratulations_01c_kpr",
				"Cheering/Woody/Woody_GottaCelebrate_01b_kpr" },
			new string[] { "Cheering/Woody/Woody_Outstanding_01a_kpr",
				"Cheering/Woody/Woody_GreatWork_01a_kpr" },
			new string[] { "Cheering/Woody/Woody_Fantastic_01b_kpr",
				"Cheering/Woody/Woody_KnewYouCould_01a_kpr",
				"Cheering/Woody/Woody_PrettyGreat_01c_kpr" },
			new string[] { "Cheering/Woody/Woody_RealHero_01a_kpr",
				"Cheering/Woody/Woody_AmImprSsed_01b_kpr" },
		};

		private static string[][] AliensVictoryVoices = new string[][] {
			new string[] { "Cheering/Aliens/3Aliens_YourNirvana",
				"Cheering/Aliens/3Aliens_YourPerfection" },
			new string[] { "Cheering/Aliens/3Aliens_FoundWorthy",
				"Cheering/Aliens/3Aliens_RarePower" },
			new string[] { "Cheering/Aliens/3Aliens_Accomplishments",
				"Cheering/Aliens/3Aliens_HeroPower",
				"Cheering/Aliens/3Aliens_EternallyGrateful" },
			new string[] { "Cheering/Aliens/Alien_Nirvana_71c_kpr",
				"Cheering/Aliens/Alien_Transcendence_73a_kpr" },
		};

		/// <summary>
		/// The on-screen banner appears only when cheats are enabled, but the text is logged in
		/// every case.
		/// </summary>
		public void ShowWarningMessage(string text)
		{
			if (Globals.CheatsEnabled) {
				var msgNode = Root["WarningMessage"];
				msgNode.Layer = 35;
				msgNode["WarningText"].Text = text;
				msgNode.Visible = true;
				msgNode.RunAnimation("Start");
			}

			Lime.Logger.Write(text);
		}

		public void ShowWarningMessage(string format, params object[] args)
		{
			ShowWarningMessage(String.Format(format, args));
		}

		/// <summary>
		/// Scans from the end so that removing the character at i leaves the unvisited indices
		/// unchanged; the collected goal characters are returned in reverse order. For example,
		/// "pGqH" with goals G and H returns "HG" and leaves marbles as "pq".
		/// </summary>
		private static string ExtractGoalMarbles(ref string marbles, ItemKind goal1, ItemKind goal2)
		{
			string item = string.Empty;
			for (int i = marbles.Length - 1; i >= 0; i--) {
				char c = marbles[i];
				ItemKind kind = PlayBoard.CharToItem(c);
				if (kind == goal1 || kind == goal2) {
					marbles = marbles.Remove(i, 1);
					item += c.ToString();
				}
			}
			return item;
		}

		/// <summary>
		/// Changes only the final rotation key, and only when there are at least two keys;
		/// ResetCache makes the animator use the new value.
		/// </summary>
		private static void ScaleFinalRotation(Lime.Widget marbleGroup, float rotationFactor)
		{
			Animator<float> anir;
			if (marbleGroup != null && marbleGroup.Animators.TryFind("Rotation", out anir, null) && anir.Keys.Count > 1) {
				float num = anir.Keys.Last().Value;
				anir.Keys.Last().Value = num * rotationFactor;
				anir.ResetCache();
			}
		}

		/// <summary>
		/// All line bonuses share the "Line" icon; for any kind without an icon the method returns
		/// early and leaves visibility as it was. Otherwise only the child whose Id matches is
		/// shown.
		/// </summary>
		internal static void ShowBonusKindIcon(ItemKind kind, Widget root)
		{
			string name;
			if (kind.IsLineBonus()) {
				name = "Line";
			} else if (kind == ItemKind.ItemFlashBombKind) {
				name = "Lightning";
			} else if (kind == ItemKind.AreaBomb) {
				name = "Ball";
			} else if (kind == ItemKind.Kite) {
				name = "Kite";
			} else {
				return;
			}
			foreach (var n in root.Nodes) {
				n.AsWidget.Visible = n.Id == name;
			}
		}

		/// <summary>
		/// The booster is charged only when it is not free, but the timestamp, saveProgress,
		/// investment and usage are recorded either way. The investment is the first pack's price
		/// divided by its quantity.
		/// </summary>
		private void SpendBooster(BoosterType type, ref bool saveProgress)
		{
			if (!Boosters.IsFree(type, levelIdentity, null, false)) {
				Boosters.Spend(type, Match.Statistics.Kontagent.Location.Match3, null);
			}
			The.Progress.LastBoosterUsingTimeStamp[type] = TimeServer.GetTime(false);
			saveProgress = true;
			this.Director.RegisterInvestment(Boosters.GetPackPrices(type)[0] / Boosters.GetPackQuantities(type)[0]);
			SessionData.RegisterBoosterUsage(type);
			Boosters.SetSelected(type, false);
		}

		/// <summary>
		/// True only when between 1 and LowMovesHighlight turns remain and the game is in neither
		/// won state.
		/// </summary>
		private bool IsLowMovesHighlighted()
		{
			return this.TurnsLeft <= The.Config.LowMovesHighlight && this.TurnsLeft > 0 && this.state != State.Won && this.state != State.WonCascade;
		}
	}
}
