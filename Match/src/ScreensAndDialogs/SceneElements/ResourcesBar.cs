/*
 * Binds a top bar to the player's gold and the city's first resource through two animated
 * counters. The display mode picks the layout. Only the All mode wires the expand buttons, which
 * toggle the bar and every button icon between "Expand" and "Collapse".
 */
using Lime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class ResourcesBar
	{
		public readonly ScoreUpdater CoinsUpdater;
		public readonly ScoreUpdater Res1Updater;
		public readonly Widget Root;

		private readonly City city;
		private readonly List<Button> expandButtons;

		private bool expanded;

		public ResourcesBar(Widget root, City city, TopBarDisplayModes mode = TopBarDisplayModes.All, bool hidePlusButtons = false)
		{
			this.city = city;
			Root = root;

			CoinsUpdater = new ScoreUpdater(root["OurCoins"], 1000000);

			The.Application.LanguageChanged += () => CoinsUpdater.Reset(The.Progress.Gold);

			Res1Updater = new ScoreUpdater(root[">Res01/ResAmount"], 1000000);

			// Expand buttons are any descendant buttons whose Id starts with "BtnResExpand".
			// Buttons with an empty or null Id are skipped.
			expandButtons = Root.Descendants.OfType<Button>().Where(b => !string.IsNullOrEmpty(b.Id) && b.Id.StartsWith("BtnResExpand")).ToList();

			SetMode(mode);
			// Runs after SetMode, so the counters show current values at once, without counting
			// up.
			SyncWithProgress(true);
		}

		private void SetMode(TopBarDisplayModes mode)
		{
			// Only All subscribes ExpandButton_Clicked. In OnlyCoins and other modes the expand
			// buttons do nothing.
			switch (mode) {
				case TopBarDisplayModes.All: 
					Root.RunAnimation("Collapsed");
					foreach (var b in expandButtons) {
						b.Clicked += ExpandButton_Clicked;
						b["IconGroup"].RunAnimation("Collapsed");
					}
					break;
				case TopBarDisplayModes.OnlyCoins:
					Root.RunAnimation("OnlyCoins");
					break;
				default:
					break;
			}
		}

		public bool ShopButtonVisible
		{
			get => Root["BtnBuyCoins"].Visible;
			set => Root["BtnBuyCoins"].Visible = value;
		}

		public bool IsPlaying() => CoinsUpdater.Playing || Res1Updater.Playing;

		public void SyncWithProgress(bool immediately = false)
		{
			CoinsUpdater.Set(The.Progress.Gold, immediately);
			var city = The.Progress.GetCityData(this.city);
			Res1Updater.Set(city.Resources[ResourceType.Resource1], immediately);
		}

		public Widget ShowCoinsSubstraction(int amount)
		{
			// Every call reuses the same "Substract" widget, restarting its "Start" animation with
			// the new amount.
			var result = GetSubstractionWidget();
			result["Amount"].Text = amount.Localize("N0");
			result.RunAnimation("Start");
			return result;
		}

		private Widget GetSubstractionWidget() => Root["Substract"];

		private void ExpandButton_Clicked()
		{
			// Clicks are ignored while the bar's animation runs, so an expand cannot cut off a
			// collapse or the reverse.
			if (Root.IsRunning) {
				return;
			}
			if (!expanded) {
				Expand();
			} else {
				Collapse();
			}
		}

		public void Expand()
		{
			// The guard makes repeated calls harmless. Collapse has the same guard, so neither
			// restarts an animation already shown.
			if (expanded) {
				return;
			}
			expanded = true;
			var animationId = "Expand";
			Root.RunAnimation(animationId);

			foreach (var c in expandButtons) {
				c["IconGroup"].RunAnimation(animationId);
			}
		}

		public void Collapse()
		{
			if (!expanded) {
				return;
			}
			expanded = false;
			var animationId = "Collapse";
			Root.RunAnimation(animationId);

			foreach (var c in expandButtons) {
				c["IconGroup"].RunAnimation(animationId);
			}
		}
	}
}
