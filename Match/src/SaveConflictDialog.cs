/*
 * Fills the scene's device and server panels from the two progress snapshots and plays the
 * highlight on the side with more completed levels. Each button stores its side in Choice and then
 * closes the dialog. A caller runs Run as a task and reads Choice once it finishes.
 */
using System.Collections.Generic;
using Lime;

namespace Match
{
	/// <summary>
	/// Lets the player keep the progress on this device or take the one from the server.
	/// Run waits until a side is picked; the back button does not close it.
	/// </summary>
	public class SaveConflictDialog : Dialog
	{
		public enum PlayerChoice
		{
			Local,
			Remote
		}

		public PlayerChoice Choice { get; private set; }

		private readonly SpaceRanger.Scenes.SaveConflictDialog view;

		public SaveConflictDialog(GameProgress local, GameProgress remote)
			: base("Shell/SaveConflictDialog", "Show", Layer.Alert)
		{
			view = new SpaceRanger.Scenes.SaveConflictDialog(Root);
			ShowProgress(local, view._CityNameDevice.Widget, view._SubProgressDevice.Widget, view._ProgressDevice.Widget, view._CoinsLocal.Widget);
			ShowProgress(remote, view._CityNameServer.Widget, view._SubProgressServer.Widget, view._ProgressServer.Widget, view._CoinsServer.Widget);
			// Ties favour the device: equal completed-level totals run the device animation.
			if (local.CalcTotalLevelsCompleted() >= remote.CalcTotalLevelsCompleted()) {
				view._FutherProgressGroup.RunAnimationDevice();
			} else {
				view._FutherProgressGroup.RunAnimationServer();
			}
			view._BtnDevice.Widget.Clicked = () => Choose(PlayerChoice.Local);
			view._BtnServer.Widget.Clicked = () => Choose(PlayerChoice.Remote);
		}

		private static void ShowProgress(GameProgress progress, Widget cityName, Widget subProgress, Widget total, Widget coins)
		{
			var city = progress.GetCurrentCity();
			cityName.Text = city.GetLocalizationName();
			// Shows how many level entries the current city's data holds, beside the overall
			// completed-level total.
			subProgress.Text = city.Data(progress).Levels.Count.ToString();
			total.Text = progress.CalcTotalLevelsCompleted().ToString();
			coins.Text = progress.Gold.ToString();
		}

		/// <summary>
		/// Choice is set before Close, so it is already filled in when WaitForClosed in Run
		/// returns.
		/// </summary>
		private void Choose(PlayerChoice choice)
		{
			Choice = choice;
			Close();
		}

		public IEnumerator<object> Run()
		{
			yield return WaitForClosed();
		}

		protected override bool HandleAndroidBackButton()
		{
			return true;
		}
	}
}
