/*
 * Shows the rewards of a bought pack and animates them flying into the balance. The constructor
 * fills either the coins-only slot or the mixed slot, then starts two tasks. WaitShakeEffect
 * starts the screen shake when the Win animation reaches its marker. ShowTask builds the gold
 * counter and the lives panel, then starts FlyRewardsTask. FlyRewardsTask flies the coins and then
 * any infinite lives along one shared spline. The coinFlown event rolls the counter after each
 * coin flight, and the dialog closes when the flights end.
 */
using Lime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match
{
	public class ShopPackBuy : Dialog
	{
		/// <summary>
		/// True only when no reward has a type other than Coins.
		/// </summary>
		private readonly bool isOnlyCoins;
		private readonly Widget slotWidget;
		private readonly bool thereIsInfiniteLives;
		private List<Widget> boostersWidgets = new List<Widget>();
		private int? rewardClickedIndex;
		private int coinsAmount;
		private object tipTaskTag = new object();
		/// <summary>
		/// Created in ShowTask. The coinFlown handler uses it, and that is safe because
		/// FlyRewardsTask, which raises coinFlown, is added only at the end of ShowTask.
		/// </summary>
		private ScoreUpdater goldUpdater;
		
		public ShopPackBuy(List<GiftBoxReward> rewards, string purchasedPackId) : base("Shell/ShopPackBuy", "Show", Layer.Dialog)
		{
			isOnlyCoins = !rewards.Any(r => r.Type != GiftBoxRewardType.Coins);
			thereIsInfiniteLives = rewards.Any(r => r.Type == GiftBoxRewardType.InfiniteLives);
			// Hidden here; ShowTask plays Ui's Show animation once Win is ready.
			Root["Ui"].RunAnimation("Hidden");
			// The rewards must include a Coins entry, or First throws. ShowTask starts the counter
			// this far below current gold so the roll shows the gain.
			coinsAmount = rewards.First(r => r.Type == GiftBoxRewardType.Coins).Amount;
			coinFlown += () =>
			{
				goldUpdater.RollTo(The.Progress.Gold);
			};
			if (isOnlyCoins) {
				slotWidget = Root["SlotCoinsTemplate"];
				slotWidget.Visible = true;
				Root["SlotTemplate"].Visible = false;
				Root.RunAnimation("WithoutInfiniteLives", "InfiniteLives");
				// All rewards are coins here, so only the first reward's amount is shown.
				slotWidget["RewardTemplate"].Find<SimpleText>("Value").Text = rewards[0].Amount.ToString();
			} else {
				slotWidget = Root["SlotTemplate"];
				
				if (purchasedPackId != null) {
					// Removes "Template" to get the animation name, so "StarterPackTemplate" runs
					// "StarterPack".
					var packId = purchasedPackId.Replace("Template", string.Empty);
					slotWidget["PackSpecific"].RunAnimation(packId);
				}
				Root["SlotCoinsTemplate"].Visible = false;
				
				// Counts the booster rewards only. For example, four boosters give 4 > 3, which
				// selects the "Big" layout; three or fewer select "Sm".
				int rewardsWithoutCoinsLength = rewards.Count(r => (r.Type != GiftBoxRewardType.Coins) && (r.Type != GiftBoxRewardType.InfiniteLives));
				bool isBig = rewardsWithoutCoinsLength > 3;
				Root.RunAnimation(isBig ? "Big" : "Sm", "PackSize");
				if (!thereIsInfiniteLives) {
					Root.RunAnimation("WithoutInfiniteLives", "InfiniteLives");
				}

				// Booster slots are numbered from 1 and formatted with two digits, so the first
				// booster fills Boost01.
				int boosterIndex = 1;
				for (int i = 0; i < rewards.Count; i++) {
					GiftBoxReward reward = rewards[i];
					Widget rewardTemplate;
					if (reward.Type == GiftBoxRewardType.Coins) {
						rewardTemplate = slotWidget["Coins"]["RewardTemplate"];
					} else if (reward.Type == GiftBoxRewardType.InfiniteLives) {
						rewardTemplate = slotWidget["InfiniteLives"]["RewardTemplate"];
					} else {
						rewardTemplate = slotWidget[string.Format("Boost{0:00}", boosterIndex)]["RewardTemplate"];
						boostersWidgets.Add(rewardTemplate);
						boosterIndex++;
					}
					
					SetupRewardTemplate(rewardTemplate, reward);
				}
				// Hides the slots left over after the boosters. With two boosters, Boost03 through
				// Boost06 are hidden, so there are six slots at most.
				for (int i = rewardsWithoutCoinsLength + 1; i <= 6; i++) {
					slotWidget[string.Format("Boost{0:00}", i)]["RewardTemplate"].Visible = false;
				}
			}

			// Both tasks run side by side from the start.
			Root.Tasks.Add(WaitShakeEffect);
			Root.Tasks.Add(ShowTask);
		}

		/// <summary>
		/// Fills one reward template by type. A booster shows its Booster name, or its Powerup name
		/// when Booster is null.
		/// </summary>
		public static void SetupRewardTemplate(Widget template, GiftBoxReward reward)
		{
			switch (reward.Type) {
				case GiftBoxRewardType.Boosters:
					string boosterName = reward.Booster.HasValue ? reward.Booster.Value.ToString() : reward.Powerup.Value.ToString();
					template["BoosterType"]["Texture"].RunAnimation(boosterName);
					// A single booster uses its own layout and shows no counter.
					if (reward.Amount == 1) {
						template.RunAnimation("SingleBooster");
						return;
					} else {
						template.RunAnimation("Booster");
						template["Counter"].Text = reward.Amount.ToString();
						return;
					}
				case GiftBoxRewardType.Coins:
					template.RunAnimation("Coins");
					template["Value"].Text = reward.Amount.Localize();
					return;
				case GiftBoxRewardType.InfiniteLives:
					template.RunAnimation("InfiniteLives");
					// Amount is in minutes; 90 becomes 5400 seconds before formatting.
					template["Value"].Text = Toolbox.GetFormattedTimeShort(new TimeSpan(0, 0, reward.Amount * 60));
					return;
				case GiftBoxRewardType.Resource:
				case GiftBoxRewardType.Lives:
				// Resource, Lives and any other type leave the template as it is.
				default:
					return;
			}
		}

		/// <summary>
		/// Checks the Win animation frame on each tick and starts the shake once it reaches the
		/// ShakeScreenHere marker. First throws if the marker does not exist.
		/// </summary>
		private IEnumerator<object> WaitShakeEffect()
		{
			while (true) {
				var shakeMarker = Root["Win"].Markers.First(m => m.Id == "ShakeScreenHere");
				if (Root["Win"].AnimationFrame >= shakeMarker.Frame) {
					Root.Tasks.Add(ShakeScreenTask);
					yield break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Circles Root around its start position with a shrinking radius and zooms Win, while a
		/// vertical offset rises and falls. The offset equals deflection until deflection passes
		/// 50. After that it equals 100 minus deflection, so it returns to zero as deflection
		/// reaches 100.
		/// </summary>
		private IEnumerator<object> ShakeScreenTask() {
			Widget chestContainer = Root["Win"];
			float amplitude = 15;
			float deflection = 0;
			float zoomFactor = 0.15f;
			Vector2 initialPos = Root.Position;
			Vector2 initialZoom = chestContainer.Scale;
			float time = 0;
			bool zoomEaseOut = false;
			
			while (true) {
				
				// The loop ends only when the shake and zoom have decayed to zero and the vertical
				// offset has come back; position and scale are then restored.
				if ((amplitude <= 0.000001f && zoomFactor <= 0.000001f && deflection >= 100) && zoomEaseOut) {
					Root.Position = initialPos;
					chestContainer.Scale = initialZoom;
					break;
				}
				
				var freq = 100 * 2 * Mathf.Pi;
				var deltaPosition = amplitude * Vector2.CosSin(freq * time);
				
				Root.Position = initialPos + deltaPosition;
				Root.Position -= Vector2.Down * (zoomEaseOut ? (100 - deflection) : deflection);
				chestContainer.Scale = initialZoom + Vector2.One * zoomFactor;

				if (deflection > 50 && !zoomEaseOut) {
					zoomEaseOut = true;
				}
				
				// time holds the total elapsed time, so each frame takes a larger step off
				// amplitude and zoom. The clamps keep them within [0, 15] and [0, 0.15].
				time += Task.Current.Delta;
				
				amplitude -= 15 * time;
				zoomFactor -= 0.3f * time;
				
				amplitude = Mathf.Clamp(amplitude, 0, 15);
				zoomFactor = Mathf.Clamp(zoomFactor, 0, 0.15f);
				
				// The offset moves at 375 units per unit time while rising and 37.5 once easing
				// out.
				var deflectionVelocity = (zoomEaseOut ? 1.0f : 10.0f) * 300 / 8;
				deflection += deflectionVelocity * time;
				yield return null;
			}
		}

		private IEnumerator<object> FlyRewardsTask()
		{
			Widget flyingRewards = Root["FlyingRewards"];
			Widget coinUi = Root["BalanceCoins"];
			
			Spline spline = flyingRewards.TryFind<Spline>("Spline");
			SplinePoint startPoint = spline.TryFind<SplinePoint>("Start");
			SplinePoint endPoint = spline.TryFind<SplinePoint>("End");
			Widget resWidget = flyingRewards["@Res1"];
			void UpdateCoinTransition(Widget coinWidget) {
				resWidget["RewardTemplate"].RunAnimation("Coins");
				resWidget["Value"].Text = coinWidget["Value"].Text;
				resWidget.Visible = true;
				coinWidget.Visible = false;
				resWidget["RewardTemplate"].Scale = coinWidget.CalcTransitionToSpaceOf(resWidget).ToTransform2().Scale;
				// The flight ends at the centre of the coin balance.
				endPoint.Position = (coinUi.CalcPositionInSpaceOf(flyingRewards) + (coinUi.Size / 2.0f)) / spline.Size;
				startPoint.Position = coinWidget.CalcPositionInSpaceOf(flyingRewards) / spline.Size;
			};
			
			// A coins-only pack has one flight and closes 1.5 seconds after the counter starts
			// rolling.
			if(isOnlyCoins) {
				UpdateCoinTransition(Root["Coins"]["RewardTemplate"]);
				yield return flyingRewards.RunAnimation("Start");
				coinFlown();
				yield return 1.5f;
				Close();
				yield break;
			}

			UpdateCoinTransition(Root["SlotTemplate"]["Coins"]["RewardTemplate"]);
			yield return flyingRewards.RunAnimation("Start");
			coinFlown();
			
			if (thereIsInfiniteLives) {
				Widget lifeWidget = Root["SlotTemplate"]["InfiniteLives"]["RewardTemplate"];
				Widget targetTransition = Root["Ui"]["Lives"];
				resWidget["RewardTemplate"].RunAnimation("InfiniteLives");
				resWidget["Value"].Text = lifeWidget["Value"].Text;
				// Rewinds the flight animation so Start plays again from the beginning for the
				// lives.
				flyingRewards.AnimationFrame = 0;
				resWidget.Visible = true;
				lifeWidget.Visible = false;
				resWidget["RewardTemplate"].Scale = lifeWidget.CalcTransitionToSpaceOf(resWidget).ToTransform2().Scale;
				Vector2 delta = new Vector2(-targetTransition.Size.X / 2, targetTransition.Size.Y / 2);
				endPoint.Position = (targetTransition.CalcPositionInSpaceOf(flyingRewards) + delta) / spline.Size;
				startPoint.Position = lifeWidget.CalcPositionInSpaceOf(flyingRewards) / spline.Size;
				endPoint.TangentWeight = 0;
				
				yield return flyingRewards.RunAnimation("Start");
			}
			yield return Root["Boosts"].RunAnimation("Hide");

			yield return 0.5f;
			Close();
		}

		private IEnumerator<object> ShowTask()
		{
			yield return Root["Win"];
			Widget uiWidget = Root["Ui"];
			Widget livesWidget = uiWidget["Lives"];
			Widget balanceGroup = uiWidget["BalanceCoins"]["Group"];
			
			balanceGroup["BtnBuyCoins"].Visible = false;
			goldUpdater = new ScoreUpdater(balanceGroup["OurCoins"]);
			// The counter starts at gold minus the purchased coins, since Progress.Gold already
			// includes them.
			goldUpdater.Reset(The.Progress.Gold - coinsAmount);
			
			if (!thereIsInfiniteLives) {
				livesWidget.Visible = false;
			} else {
				livesWidget["LifePlusGroup"].Visible = false;
				var livesControl = new ScreensAndDialogs.Map.LivesControl(livesWidget["Lives"], null);
				livesControl.Update();
			}
			
			// The reward flights start only after the UI has finished appearing.
			yield return uiWidget.RunAnimation("Show");
			
			Root.Tasks.StopByTag(tipTaskTag);
			Root.Tasks.Add(FlyRewardsTask);
		}
		
		private event Action coinFlown;
	}
}
