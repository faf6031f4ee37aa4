/*
 * Decides which power-ups the level offers and drives the on-screen buttons for them. The
 * constructor always fills AvailablePowerUps first. Unless controls are hidden, it then binds up
 * to three of them to the BoosterButton widgets and forwards their clicks through ButtonClicked.
 * SetActivated and Deactivate move the selection and enable or disable the other buttons by
 * animation. MakeFree and NoFree swap a button's count display for a free label, and count
 * refreshes skip free power-ups. With hideControls true, powerUpButtons stays null, so the members
 * that walk it need the panel to be set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class PowerUpsController
	{
		readonly GameScreen gameScreen;
		PowerUpButton activeButton;
		PowerUpButton[] powerUpButtons;
		public EventHandler<PowerUpButton> ButtonClicked;
		/// <summary>
		/// Power-ups currently shown as free. Count updates leave them alone until NoFree.
		/// </summary>
		readonly HashSet<PowerUpType> freePowerUps = new HashSet<PowerUpType>();
		
		public List<PowerUpType> AvailablePowerUps { get; private set; }
		
		public PowerUpsController(GameScreen gameScreen, bool hideControls)
		{
			this.gameScreen = gameScreen;
			SetupAvailablePowerUps();
			
			if (!hideControls) {
				SetupPowerUpsPanel();
			}
		}

		public PowerUpType? FinalPowerUp
		{
			// The hinted power-up is the one whose view is playing "Hint"; null if none is.
			get {
				foreach (PowerUpButton button in powerUpButtons) {
					if (button.View.CurrentAnimation == "Hint") {
						return button.PowerUp;
					}
				}
				return null;
			}
			set {
				// Setting null runs "Def" on every button.
				var hintButton = value.HasValue ? GetButtonForPowerUp(value.Value) : null;
				foreach (PowerUpButton button in powerUpButtons) {
					button.View.TryRunAnimation(button == hintButton ? "Hint" : "Def");
				}
			}
		}

		public static void UpdatePowerUpCount(Widget btn, PowerUpType type)
		{
			int count = PowerUps.GetCount(type);
			// A count of 0 shows the plus group instead of the counter.
			var hideCount = count == 0;
			btn["PlusGroup"].Visible = hideCount;
			btn["CounterGroup"].Visible = !hideCount;
			if (!hideCount) {
				var counterGrp = btn["CounterGroup"];
				var counterVal = count.ToString();
				counterGrp.Find<Lime.Text>("Counter").Text = counterVal;
				Toolbox.AdjustForLength(counterGrp, counterVal);
			}
		}
		
		public void MakeFree(PowerUpType type)
		{
			// A type with no button is ignored and not marked free.
			var button = powerUpButtons.FirstOrDefault(b => b.PowerUp == type);
			if (button != null) {
				freePowerUps.Add(type);
				button.View["PlusGroup"].Visible = false;
				button.View["CounterGroup"].Visible = false;
				button.View["FreeGroup"].Visible = true;
				button.View["FreeGroup"].RunAnimation("Show");
			}
		}
		
		public void NoFree()
		{
			foreach (var pu in freePowerUps) {
				var button = powerUpButtons.FirstOrDefault(b => b.PowerUp == pu);
				if (button != null) {
					button.View["FreeGroup"].Visible = false;
					// Puts the normal count display back where the free label was.
					UpdatePowerUpCount(button.View, pu);
				}
			}
			freePowerUps.Clear();
		}

		public void UpdateAllPowerUpCount()
		{
			foreach (var button in powerUpButtons) {
				if (!freePowerUps.Contains(button.PowerUp)) {
					UpdatePowerUpCount(button.View, button.PowerUp);
				}
			}
		}
		
		public bool IsAvailable(PowerUpType powerUp)
		{
			return AvailablePowerUps.Contains(powerUp);
		}

		public Widget FindButtonForPowerUp(PowerUpType type)
		{
			foreach (PowerUpButton button in powerUpButtons) {
				if (button.PowerUp == type) {
					return button.View;
				}
			}
			return null;
		}

		public Widget FindButtonForPowerUp(string id)
		{
			foreach (PowerUpButton button in powerUpButtons) {
				if (button.View.Id == id) {
					return button.View;
				}
			}
			return null;
		}

		public PowerUpButton GetButtonForPowerUp(PowerUpType type)
		{
			return powerUpButtons.FirstOrDefault(b => b.PowerUp == type);
		}

		public void SetActivated(PowerUpButton button)
		{
			var _ = gameScreen.Root;
			PowerUpButton oldButton = null;
			if (activeButton != null) {
				oldButton = activeButton;
				activeButton.View["BoosterType"].RunAnimation("Release");
				activeButton.View["Selection"].RunAnimation("Hide");
			}
			// Passing the already active button deselects it: it was released above and
			// activeButton becomes null.
			if (activeButton != button) {
				activeButton = button;
				activeButton.View["BoosterType"].RunAnimation("Press");
				activeButton.View["Selection"].RunAnimation("Show");
				activeButton.View["AddSelectionOnGameScreen"].Visible = true;
			} else {
				activeButton = null;
			}
			
			// The clicked button is skipped. The previous button is disabled only after its
			// Release animation stops, and only if another button is still active. Every other
			// button gets "Disable" unless it is already playing it.
			foreach (PowerUpButton powerUpButton in powerUpButtons) {
				var view = powerUpButton.View["BoosterType"];
				if (powerUpButton == button) {
					continue;
				}
				if (powerUpButton == oldButton) {
					Action onStopped = null;
					// The handler removes itself, so it runs only once.
					onStopped = () => {
						view.AnimationStopped -= onStopped;
						if (activeButton != null && activeButton != powerUpButton) {
							view.RunAnimation("Disable");
						}
					};
					view.AnimationStopped += onStopped;
				} else if (view.CurrentAnimation != "Disable") {
					view.RunAnimation("Disable");
				}
			}
		}

		public void Deactivate()
		{
			// Does nothing when no button is selected. Otherwise it re-enables the others and
			// releases the active one.
			if (activeButton != null) {
				foreach (var powerUpButton in powerUpButtons) {
					if (powerUpButton != activeButton) {
						powerUpButton.View["BoosterType"].RunAnimation("Enable");
					}
				}
				activeButton.View["BoosterType"].RunAnimation("Release");
				activeButton.View["Selection"].RunAnimation("Hide");
				activeButton = null;
			}
		}
		
		void SetupAvailablePowerUps()
		{
			var board = gameScreen.board;
			var city = gameScreen.City;
			var cityState = gameScreen.Info;
			var freePowerup = gameScreen.FreePowerUp;
			// A free power-up given by the level replaces the unlocked list with just that one.
			if (freePowerup != null)
			{
				AvailablePowerUps = new List<PowerUpType>() { freePowerup.Value };
				return;
			}
			
			// In the editor the unlocked set comes from the level identity; otherwise it comes
			// from the city.
			var availablePowerUps = Toolbox.IsInEditor() ? PowerUps.GetUnlocked(gameScreen.levelIdentity) : PowerUps.GetUnlocked(city);
			

			// Waterfall is offered only when the board has cornerstones, and Earthquake only when
			// it has armored tiles.
			if (board.NumCornerstones() <= 0) {
				availablePowerUps.Remove(PowerUpType.Waterfall);
			}

			if (board.NumArmoredTiles() <= 0) {
				availablePowerUps.Remove(PowerUpType.Earthquake);
			}
			
			
			AvailablePowerUps = availablePowerUps;
		}
		
		void SetupPowerUpsPanel()
		{
			var root = gameScreen.Root;
			var panel = root.Find<Widget>("BonusGroup");
			var powerUpsCount = AvailablePowerUps.Count;
			panel.Visible = powerUpsCount != 0;
			powerUpButtons = new PowerUpButton[powerUpsCount];
			
			// Only BoosterButton1 to BoosterButton3 exist, so at most the first three available
			// power-ups get a button. Widgets left over are hidden.
			for (int i = 0; i < 3; ++i) {
				var buttonWidget = (Widget)root["BoosterButton" +  (i + 1)];
				if (i < powerUpsCount) {
					var powerUpButton = new PowerUpButton(buttonWidget, AvailablePowerUps[i]);
					powerUpButton.View.Visible = true;
					SetBonusForPowerUpButton(powerUpButton);
					powerUpButtons[i] = powerUpButton;
				} else {
					buttonWidget.Visible = false;
				}
			}
		}
		
		void SetBonusForPowerUpButton(PowerUpButton powerUpButton)
		{
			var type = powerUpButton.PowerUp;
			var icon = powerUpButton.View["BoosterType"]["Texture"];
			// Picks the icon animation named after the type and falls back to "Unknown".
			if (!icon.TryRunAnimation(type.ToString())) {
				icon.RunAnimation("Unknown");
			}
			if (!freePowerUps.Contains(type)) {
				UpdatePowerUpCount(powerUpButton.View, type);
			}
			// With no subscriber on ButtonClicked, a click does nothing.
			powerUpButton.Btn.Clicked = () => ButtonClicked?.Invoke(this, powerUpButton);
		}

		public void SetDefault(PowerUpButton button)
		{
			// Deactivates only when the given button is the active one.
			if (activeButton == button) {
				Deactivate();
			}
		}

		public bool IsFree(PowerUpType type)
		{
			return freePowerUps.Contains(type);
		}
	}

	public class PowerUpButton
	{
		public PowerUpButton(Widget view, PowerUpType type)
		{
			View = view;
			// The view id becomes "PowerUpButton" plus the type name, which
			// FindButtonForPowerUp(string) matches against.
			View.Id = "PowerUpButton" + type;
			PowerUp = type;
			Btn = view.Find<Button>("ActualBoosterButton");
		}

		public PowerUpType PowerUp { get; private set; }
		public Widget View { get; private set; }
		public Button Btn { get; private set; }
		public bool AvailableInventory => PowerUps.GetCount(PowerUp) > 0;
		/// <summary>
		/// The full price is the first entry of the pack price list.
		/// </summary>
		public int FullPrice => PowerUps.GetPackPrices(PowerUp)[0];
	}
}
