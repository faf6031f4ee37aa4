/*
 * Handles the three booster types (Lightning, Energy, Kites): unlocking, per-level free use,
 * counts, selection flags and the three booster buttons. Counts and selection live on
 * GameProgress, which is The.Progress unless another instance is passed in. Unlocking depends on
 * level indices in AndysRoom and on constructed key buildings. SetupButtons fills the slots
 * Bonus1–Bonus3. Each button's click handler toggles selection, opens the pack purchase dialog, or
 * shows an unlock tip for an empty slot. A purchase adds boosters, rebuilds all three buttons
 * through a callback, saves, and then selects the bought booster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Statistics;
using System.Collections;

namespace Match
{
	public static class Boosters
	{
		public static bool IsFree(this BoosterType boosterType, LevelIdentity levelIdentity, GameProgress progress = null, bool notCurrentWorksToo = false)
		{
			progress = progress ?? The.Progress;
			// A booster is free only on its own unlocking level in AndysRoom, and not on a KB
			// level. For example, Lightning is free on index 10.
			if (UnlockLevels.ContainsKey(boosterType) &&
				levelIdentity != null &&
				levelIdentity.City == City.AndysRoom &&
				!levelIdentity.IsKbLevel &&
				levelIdentity.Index == UnlockLevels[boosterType]
			) {
				var unlockingLevel = UnlockLevels[boosterType];
				// The level also has to be the current one, unless notCurrentWorksToo is set, in
				// which case replaying that level counts as well.
				return progress.GetCityData(City.AndysRoom).IsLevelCurrent(unlockingLevel) || notCurrentWorksToo;
			}
			return false;
		}

		public static readonly Dictionary<BoosterType, int> UnlockLevels = new Dictionary<BoosterType, int> {
			{ BoosterType.Lightning, 10 },
			{ BoosterType.Energy, 16 },
			{ BoosterType.Kites, 21 }
		};

		public static List<BoosterType> GetUnlocked(City city = City.AndysRoom, GameProgress progress = null)
		{
			progress = progress ?? The.Progress;
			var result = new List<BoosterType>();
			// The city argument is only compared with DMZ. For every other city, unlock state is
			// read from AndysRoom.
			if (city == CityConfig.DMZ)
				return result;
			var unlockables = CityTools.GetConfig(City.AndysRoom);
			var cityData = progress.GetCityData(City.AndysRoom);
			foreach (var kv in UnlockLevels) {
				if (cityData.IsLevelUnlocked(kv.Value)) {
					bool keyBuildingsOk = true;
					for (int i = 0; i < unlockables.KeyBuildings.Count; i++) {
						// A booster from UnlockLevels is unlocked only if its level is unlocked
						// and every key building whose UnlockingLevel is at or below that level
						// has been built. For example, Energy (16) stays locked while a key
						// building that unlocks at 12 is unbuilt.
						if (unlockables.KeyBuildings[i].UnlockingLevel <= kv.Value && !cityData.IsKeyBuildingConstructed(i)) {
							keyBuildingsOk = false;
							break;
						}
					}
					if (keyBuildingsOk) {
						result.Add(kv.Key);
					}
				}
			}
			// Boosters unlocked explicitly through UnlockBooster are appended without duplicates.
			// This list order decides which Bonus slot each booster fills.
			foreach (var boosterType in progress.UnlockedBoosters) {
				if (!result.Contains(boosterType)) {
					result.Add(boosterType);
				}
			}
			return result;
		}

		public static void UnlockBooster(this BoosterType boosterType, GameProgress progress = null)
		{
			progress = progress ?? The.Progress;
			if (!progress.UnlockedBoosters.Contains(boosterType)) {
				progress.UnlockedBoosters.Add(boosterType);
			}
		}
		/// <summary>
		/// IsSelected, SetSelected, GetCount and SetCount always use The.Progress, unlike Add and
		/// Spend, which accept a progress argument.
		/// </summary>
		public static bool IsSelected(this BoosterType type)
		{
			switch (type) {
			case BoosterType.Energy:
				return The.Progress.BoosterEnergySelected;
			case BoosterType.Lightning:
				return The.Progress.BoosterLightningSelected;
			case BoosterType.Kites:
				return The.Progress.BoosterKitesSelected;
			default:
				return false; // Should never happen.
			}
		}

		public static void SetSelected(this BoosterType type, bool value)
		{
			switch (type) {
			case BoosterType.Energy:
				The.Progress.BoosterEnergySelected = value;
				break;
			case BoosterType.Lightning:
				The.Progress.BoosterLightningSelected = value;
				break;
			case BoosterType.Kites:
				The.Progress.BoosterKitesSelected = value;
				break;
			}
		}

		public static int GetCount(this BoosterType type)
		{
			switch (type) {
			case BoosterType.Energy:
				return The.Progress.BoosterEnergyCount;
			case BoosterType.Lightning:
				return The.Progress.BoosterLightningCount;
			case BoosterType.Kites:
				return The.Progress.BoosterKitesCount;
			default:
				return 0; // Should never happen
			}
		}

		public static void SetCount(this BoosterType type, int value)
		{
			switch (type) {
			case BoosterType.Energy:
				The.Progress.BoosterEnergyCount = value;
				break;
			case BoosterType.Lightning:
				The.Progress.BoosterLightningCount = value;
				break;
			case BoosterType.Kites:
				The.Progress.BoosterKitesCount = value;
				break;
			}
		}

		/// <summary>
		/// The value is added without any clamping, and the analytics event reports that value
		/// together with the lowercased enum name, not GetKontagentName.
		/// </summary>
		public static void Add(this BoosterType type, int value, Kontagent.Location location, bool isFree, bool isIap, GameProgress progress = null)
		{
			progress = progress ?? The.Progress;
			switch (type) {
			case BoosterType.Energy:
				progress.BoosterEnergyCount += value;
				break;
			case BoosterType.Lightning:
				progress.BoosterLightningCount += value;
				break;
			case BoosterType.Kites:
				progress.BoosterKitesCount += value;
				break;
			}
			Kontagent.FireBoosterOrPowerupChangedEvent(location, value, "", type.ToString().ToLower(), isFree, isIap);
		}

		public static void Spend(this BoosterType type, Kontagent.Location location, GameProgress progress = null)
		{
			progress = progress ?? The.Progress;
			switch (type) {
			case BoosterType.Energy:
				// Counts never drop below zero, but the event below still reports -1 when the
				// count was already 0.
				progress.BoosterEnergyCount = Math.Max(progress.BoosterEnergyCount - 1, 0);
				break;
			case BoosterType.Lightning:
				progress.BoosterLightningCount = Math.Max(progress.BoosterLightningCount - 1, 0);
				break;
			case BoosterType.Kites:
				progress.BoosterKitesCount = Math.Max(progress.BoosterKitesCount - 1, 0);
				break;
			}
			Kontagent.FireBoosterOrPowerupChangedEvent(location, -1, type.ToString().ToLower(), "", false, false);
		}

		/// <summary>
		/// Lowercase name of booster type for usage in kontagent events
		/// </summary>
		public static string GetKontagentName(this BoosterType type)
		{
			string name = null;
			switch (type) {
			case BoosterType.Energy:
				name = "energy_tokens";
				break;
			case BoosterType.Lightning:
				name = "lightning";
				break;
			case BoosterType.Kites:
				name = "kites";
				break;
			}
			// Returns null for any type other than the three boosters.
			return name;
		}

		public static void ShowPacksPurchaseDialog(City city, BoosterType type, BuyPacks.OnPurchaseHandler onPurchase)
		{
			new BuyPacks (city, type.ToString(), GetPackQuantities (type), GetPackPrices (type), GetPopularPack (type), onPurchase, true);
		}

		public static int[] GetPackQuantities(this BoosterType type)
		{
			switch (type) {
			case BoosterType.Energy:
				return The.Config.BoosterEnergyPackQuantities;
			case BoosterType.Lightning:
				return The.Config.BoosterLightningPackQuantities;
			case BoosterType.Kites:
				return The.Config.BoosterKitesPackQuantities;
			default:
				return null;
			}
		}

		public static int[] GetPackPrices(this BoosterType type)
		{
			switch (type) {
			case BoosterType.Energy:
				return The.Config.BoosterEnergyPackPrices;
			case BoosterType.Lightning:
				return The.Config.BoosterLightningPackPrices;
			case BoosterType.Kites:
				return The.Config.BoosterKitesPackPrices;
			default:
				return null;
			}
		}

		public static int GetPopularPack(this BoosterType type)
		{
			switch (type) {
			case BoosterType.Energy:
				return The.Config.BoosterEnergyPopularPack;
			case BoosterType.Lightning:
				return The.Config.BoosterLightningPopularPack;
			case BoosterType.Kites:
				return The.Config.BoosterKitesPopularPack;
			default:
				return 0;
			}
		}

		public static void SetupButtons(Widget root, List<BoosterType> boosters, bool isSelectionAllowed, Func<bool> isToogleAllowed, LevelIdentity levelIdentity)
		{
			// There are always exactly three slots. Boosters beyond the third are not shown, and
			// missing ones leave a slot empty (null type).
			for (int i = 0; i < 3; i++) {
				var gfx = root["Bonus" + (i + 1)];
				if (i < boosters.Count) {
					// The callback runs after a purchase and rebuilds all three buttons with the
					// same arguments, so counters and plus icons show the new count.
					SetupBoosterButton(gfx, boosters[i], true, isSelectionAllowed, isToogleAllowed, levelIdentity, root, () => {
						SetupButtons(root, boosters, isSelectionAllowed, isToogleAllowed, levelIdentity);
					});
				} else {
					SetupBoosterButton(gfx, null, true, isSelectionAllowed, isToogleAllowed, levelIdentity, root, () => {
						SetupButtons(root, boosters, isSelectionAllowed, isToogleAllowed, levelIdentity);
					});
				}
			}
		}

		static void SetupBoosterButton(Widget gfx, BoosterType? type, bool allowed, bool isSelectionAllowed, Func<bool> isToogleAllowed, LevelIdentity levelIdentity, Widget root, Action onPurchasePacks)
		{
			if (!gfx.TryRunAnimation(allowed && type != null ? "Def" : "Locked")) {
				gfx["LockedIco"].RunAnimation(allowed && type != null ? "UnLocked" : "Locked");
			}
			if (type != null) {
				gfx["IcoGroup"]["Texture"].RunAnimation(type.ToString());
			}
			bool free = type != null && type.Value.IsFree(levelIdentity);
			var counterGroup = gfx["CounterGroup"];
			// A booster with a zero count is deselected here, so it can't stay selected with
			// nothing to spend.
			if (type == null || type.Value.GetCount() == 0 || !allowed) {
				if (type != null) {
					type.Value.SetSelected(false);
				}
				counterGroup.Visible = false;
			} else {
				var counterString = type.Value.GetCount().ToString();
				counterGroup.Visible = true;
				if (free) {
					counterGroup.RunAnimation("Free");
				} else {
					counterGroup["Counter"].Text = counterString;
					counterGroup.AdjustForLength(counterString);
				}
			}
			// The plus icon shows only when the booster has a zero count, is allowed and is not
			// free on this level.
			gfx["PlusGroup"].Visible = (type != null && type.Value.GetCount() == 0) && allowed && !free;
			Widget gfxSelection = null;
			if (gfx.TryFind("Selection", out gfxSelection)){
				gfxSelection.RunAnimation(type != null && isSelectionAllowed && type.Value.IsSelected() ? "Shown" : "Hidden");
			}
			gfx["IcoGroup"].RunAnimation(type != null && isSelectionAllowed && type.Value.IsSelected() ? "Pressed" : "Released");
			if (isSelectionAllowed) {
				gfx["Selected"].Visible = (type != null) && type.Value.IsSelected();
				// While the booster is selected, the Selected marker replaces the counter.
				if (counterGroup.Visible && gfx["Selected"].Visible) {
					counterGroup.Visible = false;
				}
			}
			// The button is either the slot widget itself or its BtnBonus child.
			Button bonusButton = gfx as Button ?? (Button)gfx["BtnBonus"];
			if (type != null) {
				bonusButton.RunAnimation("Def");
				bonusButton.Clicked = () => {
					if (TutorialDialog.Instance != null)
						TutorialDialog.Instance.Close();
					// A null isToogleAllowed counts as allowed.
					if (allowed && (isToogleAllowed?.Invoke() ?? true)) {
						// If the booster is free or in stock, a click toggles selection. Otherwise
						// it opens the pack purchase dialog.
						if (free || (type.Value.GetCount() != 0 && isSelectionAllowed)) {
							ToggleSelection(gfxSelection, gfx, type.Value);
						} else {
							ShowPacksPurchaseDialog (The.Progress.GetCurrentCity(), type.Value, delegate(int quantity, int price) {
								Boosters.Add(type.Value, quantity, Kontagent.Location.StartGame, false, false);
								// The old handler is cleared before onPurchasePacks rebuilds the
								// buttons, and the rebuild assigns a new one. The selection is
								// toggled only after the data has been saved.
								bonusButton.Clicked = null;
								onPurchasePacks();
								The.ApplicationData.Save ();
								ToggleSelection(gfxSelection, gfx, type.Value);
							});
						}
					}
				};
			} else {
				var c = gfx["BtnBonus/IcoGroup/Texture"];
				c.Visible = false;
				bonusButton.Clicked = () => {
					// Tip tasks share one tag, so a new click stops the tip that is still running
					// before it starts another.
					root.Tasks.StopByTag(showTipTaskTag);
					root.Tasks.Add(ShowTipTask(root, string.Format("{0}Tip", gfx.Id)), showTipTaskTag);
				};
			}
		}

		static readonly object showTipTaskTag = new object();

		static readonly Dictionary<string, BoosterType> BoosterTypes = new Dictionary<string, BoosterType> {
			{ "Bonus1", BoosterType.Lightning },
			{ "Bonus2", BoosterType.Energy },
			{ "Bonus3", BoosterType.Kites }
		};

		static IEnumerator<object> ShowTipTask(Widget root, string positionMarker)
		{
			// The marker is the slot Id plus "Tip", and its first six characters name the slot.
			// For example, "Bonus1Tip" gives Lightning. The tip therefore depends on the slot, not
			// on which booster list was passed in.
			var t = BoosterTypes[positionMarker.Substring(0, 6)];
			var bubbleGroup = root["TipBubbleGroup"];
			// The shown level is one higher than the stored index, so Lightning (10) reads "Play
			// Level 11".
			bubbleGroup["TipGroup"]["Tip"].Text = "[517]Play Level {0} to unlock!".Localize(UnlockLevels[t] + 1);
			bubbleGroup.RunAnimation(positionMarker);
			yield return bubbleGroup["TipBubble"].RunAnimation("Show");
			// The bubble stays visible for 1.5 between its show and hide animations.
			yield return 1.5f;
			yield return bubbleGroup["TipBubble"].RunAnimation("Hide");
		}

		static void ToggleSelection(Widget gfxSelection, Widget gfx, BoosterType type)
		{
			type.SetSelected(!type.IsSelected());
			// Unlike the static "Shown"/"Pressed" states used in SetupBoosterButton, this runs the
			// transition animations. gfxSelection is null when the slot has no Selection node.
			gfxSelection?.RunAnimation(type.IsSelected() ? "Show" : "Hide");
			gfx["IcoGroup"].RunAnimation(type.IsSelected() ? "Press" : "Release");
			// Only the first visible child of Texture is animated, and First throws an exception
			// if no child is visible.
			gfx["IcoGroup"]["Texture"].Nodes.First(n => n.AsWidget.Visible).TryRunAnimation(type.IsSelected() ? "Show" : "Idle");
			gfx["Selected"].Visible = type.IsSelected();
			gfx["CounterGroup"].Visible = !type.IsSelected();
		}
	}
}
