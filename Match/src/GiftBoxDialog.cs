/*
 * Parses, applies and displays gift rewards, and runs the chest dialog that presents them. Reward
 * strings have the form Name or Name(argument), and TryParse turns them into GiftBoxReward objects
 * whose Apply changes the player's progress. The dialog logs the rewards under a city, fills up to
 * six reward slots with SetupRewardTemplate, and runs a chain of tasks. ShowTask waits for the
 * open tap, WaitShakeEffect watches the Win animation for its shake marker and starts
 * ShakeScreenTask, and a tapped slot starts ShowRewardTipTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;

namespace Match
{
	public class GiftBoxReward
	{
		[YuzuMember]
		public GiftBoxRewardType Type;
		[YuzuMember]
		public int Amount;
		[YuzuMember]
		public BoosterType? Booster;
		[YuzuMember]
		public PowerUpType? Powerup;
		[YuzuMember]
		public string Playset;

		public void Apply()
		{
			switch (Type) {
			case GiftBoxRewardType.Boosters:
				// Both fields are checked separately, so a reward holding both a booster and a
				// power-up grants both.
				if (Booster != null) {
					Boosters.Add(Booster.Value, Amount, Statistics.Kontagent.Location.BuildKb, true, false, The.Progress);
				}
				if (Powerup != null) {
					PowerUps.Add(Powerup.Value, Amount, Statistics.Kontagent.Location.BuildKb, true, false, The.Progress);
				}
				break;
			case GiftBoxRewardType.Coins:
				The.Progress.GoldShift(Amount);
				Statistics.Kontagent.FireGoldChangedEvent(Statistics.Kontagent.Location.BuildKb, Amount, "", "coins");
				break;
			case GiftBoxRewardType.Resource:
				// The resource goes to whichever city is current when Apply runs.
				The.Progress.GetCurrentCity().Data(The.Progress).Resources.Add(ResourceType.Resource1, Amount);
				Statistics.Kontagent.FireResourceChangedEvent(Statistics.Kontagent.Location.GiftBox, Amount, "", "res1");
				break;
			case GiftBoxRewardType.Lives:
				The.Progress.AddLives(Amount);
				break;
			case GiftBoxRewardType.InfiniteLives:
				var now = TimeServer.GetTime();
				// An active timer is extended rather than restarted. With 20 minutes left and
				// Amount 60, the timer ends 80 minutes from now. An expired timer runs for 60
				// minutes from now.
				The.Progress.InfiniteLivesUntil = now < The.Progress.InfiniteLivesUntil
					? The.Progress.InfiniteLivesUntil.AddMinutes(Amount)
					: now.AddMinutes(Amount);
				The.Progress.InfiniteLivesStarted = now;
				break;
			case GiftBoxRewardType.Playset:
				The.Progress.PlaysetProgress.Unlock(Playset);
				break;
			}
		}

		public static bool TryParse(string s, out GiftBoxReward result)
		{
			result = null;
			s = s.Trim();
			var rewardType = s;
			var argument = s;
			var type = GiftBoxRewardType.Boosters;
			var amount = 1;
			BoosterType? booster = null;
			PowerUpType? powerup = null;
			string playset = null;
			// Adding 1 turns "not found" (-1) into 0 and a '(' at the start into 1. Both fail the
			// check below, and the whole string is then taken as the name.
			var openIndex = s.IndexOf('(') + 1;
			if (openIndex > 1) {
				var closeIndex = s.LastIndexOf(')');
				// Uses the last ')', so an empty argument fails. In "Coins()" both indices are 6.
				if (closeIndex <= openIndex) {
					return false;
				}
				rewardType = s.Substring(0, openIndex - 1);
				// For "Coins(500)", openIndex is 6 and closeIndex is 9, which gives name "Coins"
				// and argument "500".
				argument = s.Substring(openIndex, closeIndex - openIndex);
			}
			// A name that is not a reward type is tried as a booster name, then as a power-up
			// name. Either one makes a Boosters reward, so "Name(3)" means three of that item.
			if (!Toolbox.TryParseEnum(rewardType, out type)) {
				type = GiftBoxRewardType.Boosters;
				BoosterType boosterType;
				if (Toolbox.TryParseEnum(rewardType, out boosterType)) {
					booster = boosterType;
				} else {
					PowerUpType powerUpType;
					if (Toolbox.TryParseEnum(rewardType, out powerUpType)) {
						powerup = powerUpType;
					} else {
						return false;
					}
				}
			}
			if (type == GiftBoxRewardType.Playset) {
				playset = argument;
			} else {
				// Without parentheses the argument is the whole name, so amount keeps its default
				// of 1.
				if (openIndex > 1) {
					int.TryParse(argument, out amount);
				}
			}
			result = new GiftBoxReward { Amount = amount, Type = type, Booster = booster, Powerup = powerup, Playset = playset };
			return true;
		}
	}

	public class GiftBoxDialog : Dialog
	{
		const int MaxVisibleSlots = 6;

		/// <summary>
		/// Holds the slot whose tip is showing, or null when no tip is running.
		/// </summary>
		int? rewardClickedIndex;

		protected override bool DisableBackgroundUpdating => false;

		/// <summary>
		/// Collects only Playset and InfiniteLives slots, for callers of GetRewardWidgets.
		/// </summary>
		readonly List<(Widget widget, GiftBoxRewardType type)> rewardWidgets = new List<(Widget, GiftBoxRewardType)>();

		public GiftBoxDialog(List<GiftBoxReward> rewards, bool showBoxInstreadOfChest = false, City? city = null)
			: base("Shell/ChestDialog", "Show")
		{
			if (city != null) {
				// The first reward set for a city creates its list. Later sets are appended, so
				// each call records one more entry.
				if (!The.Progress.ClaimedRewards.ContainsKey(city.Value)) {
					The.Progress.ClaimedRewards.Add(city.Value, new List<List<GiftBoxReward>>());
				}
				The.Progress.ClaimedRewards[city.Value].Add(rewards);
			}
			Root.Tasks.Add(ShowTask);
			Root["BtnClaim"].Clicked = Close;
			Root["GiftChest"].Visible = !showBoxInstreadOfChest;
			Root["GiftBox"].Visible = showBoxInstreadOfChest;
			object tipTaskTag = new object();
			for (var i = 0; i < Mathf.Min(rewards.Count, MaxVisibleSlots); i++) {
				var reward = rewards[i];
				// Slots are named with two digits: index 0 uses Reward01 and index 5 uses
				// Reward06.
				var rewardSlot = Root[$"Reward{i + 1:00}"];
				var rewardTemplate = rewardSlot["RewardTemplate"];
				SetupRewardTemplate(rewardTemplate, reward, fromGiftBoxDialog: true);
				if (reward.Type == GiftBoxRewardType.Playset || reward.Type == GiftBoxRewardType.InfiniteLives) {
					rewardWidgets.Add((rewardTemplate, reward.Type));
				}
				var rewardIndex = i;
				(rewardTemplate["Button"] as Button).Clicked = () => {
					// Tapping the slot whose tip is already running does nothing. Tapping another
					// slot cancels the running tip through its tag and starts a new one.
					if (rewardClickedIndex == rewardIndex && rewardClickedIndex.HasValue) {
						return;
					}
					rewardClickedIndex = rewardIndex;
					Root.Tasks.RemoveAll(t => t.Tag == tipTaskTag);
					Root.Tasks.Add(ShowRewardTipTask(reward), tipTaskTag);
				};
			}

			// Hides the unused slots. For example, 4 rewards hide Reward05 and Reward06.
			for (var i = rewards.Count + 1; i <= MaxVisibleSlots; i++) {
				Root[$"Reward{i:00}"].Visible = false;
			}

			// With 4 rewards, marker AddReward5 is made to jump to Finish, so the Win animation
			// skips the reveals for empty slots.
			var marker = Root["Win"].Markers.TryFind($"AddReward{rewards.Count + 1}");
			if (marker != null) {
				marker.Action = MarkerAction.Jump;
				marker.JumpTo = "Finish";
			}
			Root.Tasks.Add(WaitShakeEffect);
			Root.ApplyAnimationImmediately();
		}

		IEnumerator<object> ShowRewardTipTask(GiftBoxReward reward)
		{
			Root["RewardInfoGroup"].RunAnimation("Hidden");
			// Waits one frame after hiding, before the layout is switched.
			yield return null;
			var rewardInfoLayout = Root["RewardInfo"];
			if (reward.Type == GiftBoxRewardType.Boosters) {
				// A Boosters reward holds either a booster or a power-up, and the booster name
				// takes priority.
				rewardInfoLayout.RunAnimation(reward.Booster?.ToString() ?? reward.Powerup.ToString());
			} else if (reward.Type == GiftBoxRewardType.Playset) {
				PlaysetModel.ResolvePlaysetById(reward.Playset, out var chosenPlayset, out var playsetItem);
				if (playsetItem != null) {
					rewardInfoLayout.RunAnimation("PlaysetItem");
					Root["PlaysetItemName"].Text = playsetItem.LocalizableName;
				} else {
					rewardInfoLayout.RunAnimation("Playset");
					Root["PlaysetCharName"].Text = chosenPlayset.LocalizableName;
				}
			} else if (reward.Type == GiftBoxRewardType.Resource) {
				rewardInfoLayout.RunAnimation("Res1");
			} else {
				rewardInfoLayout.RunAnimation(reward.Type.ToString());
			}
			yield return Root["RewardInfoGroup"].RunAnimation("Show");
			// The tip stays up for four seconds.
			yield return 4.0f;
			yield return Root["RewardInfoGroup"].RunAnimation("Hide");
			// Clearing the index lets the same slot be tapped again after its tip hides.
			rewardClickedIndex = null;
		}

		IEnumerator<object> WaitShakeEffect()
		{
			while (true) {
				// Checks every frame until the Win animation reaches the shake marker, then starts
				// the shake once and ends.
				if (Root["Win"].AnimationFrame >= Root["Win"].Markers.First(m => m.Id == "ShakeScreenHere").Frame) {
					Root.Tasks.Add(ShakeScreenTask);
					yield break;
				}
				yield return null;
			}
		}

		IEnumerator<object> ShakeScreenTask()
		{
			var chestContainer = Root["Win"];
			var amplitude = 15f;
			var deflection = 0f;
			var zoomFactor = 0.15f;
			var initialPos = Root.Position;
			var initialZoom = chestContainer.Scale;
			var time = 0f;
			var zoomEaseOut = false;
			while (true) {
				// Stops only when the shake and zoom have died out and the offset has returned to
				// 0, and then restores the original position and scale.
				if (amplitude <= 0.000001f
					&& zoomFactor <= 0.000001f
					&& deflection >= 100f
					&& zoomEaseOut) {
					Root.Position = initialPos;
					chestContainer.Scale = initialZoom;
					break;
				}
				// Time accumulates, and each frame subtracts 15·time from amplitude and 0.3·time
				// from zoom, so the decay speeds up until both clamp to zero.
				var angle = 2 * Mathf.Pi * 100f * time;
				Root.Position = initialPos + amplitude * Vector2.CosSin(angle);
				// The vertical offset climbs by 375·time per frame until deflection passes 50. It
				// then counts back down as 100 - deflection, at a tenth of the rate, so the switch
				// is smooth: 50 maps to 50. It reaches 0 at 100.
				Root.Position -= Vector2.Down * (zoomEaseOut ? 100f - deflection : deflection);
				chestContainer.Scale = initialZoom + Vector2.One * zoomFactor;
				if (deflection > 50f && !zoomEaseOut) {
					zoomEaseOut = true;
				}
				time += Task.Current.Delta;
				amplitude -= 15f * time;
				zoomFactor -= 0.3f * time;
				amplitude = Mathf.Clamp(amplitude, 0f, 15f);
				zoomFactor = Mathf.Clamp(zoomFactor, 0f, 0.15f);
				deflection += (zoomEaseOut ? 1f : 10f) * 37.5f * time;
				yield return null;
			}
		}

		public static void SetupRewardTemplate(Widget template, GiftBoxReward reward, bool fromGiftBoxDialog = false)
		{
			switch (reward.Type) {
			case GiftBoxRewardType.Boosters:
				string textureName = reward.Booster != null ? reward.Booster.ToString() : reward.Powerup.Value.ToString();
				template["BoosterType"]["Texture"].RunAnimation(textureName);
				// An amount of 1 uses the single variant, which has no counter text.
				if (reward.Amount == 1) {
					template.RunAnimation("SingleBooster");
				} else {
					template.RunAnimation("Booster");
					template["Counter"].Text = reward.Amount.ToString();
				}
				break;
			case GiftBoxRewardType.Coins:
				template.RunAnimation("Coins");
				template["Value"].Text = reward.Amount.Localize("N0");
				break;
			case GiftBoxRewardType.Resource:
				template.RunAnimation("Res1");
				template["Value"].Text = reward.Amount.Localize("N0");
				break;
			case GiftBoxRewardType.Lives:
				if (reward.Amount == 1) {
					template.RunAnimation("SingleLife");
				} else {
					template.RunAnimation("Lives");
					template["Value"].Text = reward.Amount.Localize("N0");
				}
				break;
			case GiftBoxRewardType.InfiniteLives:
				template.RunAnimation("InfiniteLives");
				// Amount is in minutes, so 90 becomes a 5400-second span.
				template["Value"].Text = Toolbox.GetFormattedTimeShort(new TimeSpan(0, 0, reward.Amount * 60));
				break;
			case GiftBoxRewardType.Playset:
				PlaysetModel.ResolvePlaysetById(reward.Playset, out var chosenPlayset, out var playsetItem);
				if (playsetItem == null) {
					template.RunAnimation("Playset");
				}
				else {
					// The flag picks the first-time animation that only this dialog uses. Other
					// callers get the plain item animation.
					template.RunAnimation(fromGiftBoxDialog ? "PlaysetItemFirstTime" : "PlaysetItem");
				}
				template["Playset"]["AvatarContainer"]["Avatar"].As<Image>().Texture = new SerializableTexture($"Shell/Playsets/{chosenPlayset.BundleName}/Avatar");
				if (playsetItem != null) {
					template["Playset"].RunAnimation("Item");
					var tex = new SerializableTexture(playsetItem.Texture);
					template["Playset"]["Item01"].Texture = tex;
					// The image takes the texture's own size first, then FitToContainer scales it
					// into its slot.
					template["Playset"]["Item01"].Size = (Vector2)tex.ImageSize;
					template["Playset"]["Item01"].FitToContainer();
				}
				break;
			default:
				return;
			}
		}

		public List<(Widget widget, GiftBoxRewardType type)> GetRewardWidgets() => rewardWidgets;

		IEnumerator<object> ShowTask()
		{
			var clicked = false;
			var btn = (Button)Root["BtnOpenBox"];
			btn.Clicked += () => clicked = true;
			btn.Enabled = false;
			// Waits for the Show animation to finish before the button can be tapped.
			yield return Root;
			btn.Enabled = true;
			yield return Task.WaitWhile(() => !clicked);
			// Disabled again straight after the tap, so further taps do nothing while the box
			// opens.
			btn.Enabled = false;
			yield return Root["Win"].RunAnimation("OpenBox");
			Root["BtnOpenBox"].Visible = false;
			yield return Root["Ui"].RunAnimation("Show");
		}
	}
}
