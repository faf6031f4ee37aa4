/*
 * Customizes another map. Intro and outro dialog cues swap the character's etch texture and play
 * its UI_Front01 animation in the Cameras track. Arrival setup shows or hides building 4 depending
 * on the city having 40 levels, and sets the etch textures. It also starts two condition monitors
 * on the map tasks, which hide the shadow nodes of buildings 3 and 5 as key-building progress
 * passes them. After arrival, the camera flies to the first bullet and a task with input locked
 * opens it. Building 0's construction changes its etch picture at a marker.
 */
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	public class PlanetPizza : Map
	{
		public override KBDialogScenario GetIntroKBScenario(int kbId)
		{
			if (kbId == 0) {
				kbIntroDialogs[kbId].Cues[2].ShowHandler = ch => {
					Toolbox.SetEtchTexture(ch, Toolbox.EtchTexture.Idea, true);
					ch.RunAnimation("UI_Front01", "Cameras");
				};
			}
			return base.GetIntroKBScenario(kbId);
		}

		public override KBDialogScenario GetOutroKBScenario(int kbId)
		{
			if (kbId == 0) {
				kbOutroDialogs[kbId].Cues[0].ShowHandler = ch => {
					Toolbox.SetEtchTexture(ch, Toolbox.EtchTexture.ExchangeMachine, true);
					ch.RunAnimation("UI_Front01", "Cameras");
				};
				kbOutroDialogs[kbId].Cues[2].ShowHandler = ch => {
					Toolbox.SetEtchTexture(ch, Toolbox.EtchTexture.ThumbUp, true);
					ch.RunAnimation("UI_Front01", "Cameras");
				};
			}
			return base.GetOutroKBScenario(kbId);
		}

		protected override void ArrivalAnimationBegun()
		{
			base.ArrivalAnimationBegun();
			// Key-building states are refreshed with false right after the base begins arrival.
			keyBuildings.UpdateStates(false);
		}

		protected override void ArrivalAnimationFinished()
		{
			camera.ZoomAndFlyTo(bullets[0].CameraCenter);
			Root.Tasks.Add(OpenFirstLevelTask);
		}

		protected override bool SetupArrival()
		{
			var result = base.SetupArrival();
			Widget common = map["Common"];
			// Building 4 plays "Show" only on an advanced arrival into a city with exactly 40
			// levels. With fewer levels, its character is hidden instead.
			if (isProgressAdvanced && cityData.Levels.Count == 40) {
				map["Building_4Ani"].RunAnimation("Show");
			}
			if (cityData.Levels.Count < 40) {
				map["Building_4Ani/Char_Hamm"].Visible = false;
			}
			new ConditionMonitoring {
				TaskList = map.Tasks,
				Condition = () => keyBuildings.NextToBuild == null || keyBuildings.NextToBuild.Index >= 3,
				Action = () => {
					map.LateTasks.Add(Code());

					IEnumerator<object> Code()
					{
						// Example: the next index is 3 and building 2 is ReachedAndCollected, so
						// the code waits 0.85 s before hiding. Otherwise the delay is 0 and the
						// shadows hide at once.
						var time = keyBuildings.NextToBuild != null && keyBuildings.NextToBuild.Index == 3 &&
							keyBuildings[2].Data.VisualState == KbState.ReachedAndCollected ? 0.85f : 0f;
						// A zero delay skips the yield, so the hiding happens in the same step.
						if (time >= 1e-6f) {
							yield return time;
						}
						Toolbox.ForEachShadowNodeSetVisible(common["Building_3Ani"], false);
					}
				}
			}.Start();
			new ConditionMonitoring {
				TaskList = map.Tasks,
				Condition = () => keyBuildings.NextToBuild == null,
				Action = () => {
					Toolbox.ForEachShadowNodeSetVisible(common["Building_5Ani"], false);
				}
			}.Start();
			// Building 1's etch picture depends on whether key building 0 is already built.
			Toolbox.SetEtchTexture(map["Building_1Ani"]["Char_Etch"],
				cityData.KeyBuildings[0].IsBuilt ? Toolbox.EtchTexture.IdeaExchangeMachine : Toolbox.EtchTexture.ColorMachineRed, false);
			Toolbox.SetEtchTexture(map["Building_5Ani"]["Char_Etch"], Toolbox.EtchTexture.Rex, false);
			return result;
		}

		protected override void InitBgBehavior()
		{
			base.InitBgBehavior();
			var common = map.TryFind<Widget>("Common");
			if (common != null) {
				// The Building_5 shadows are hidden here at background init. The arrival monitor
				// hides them again once all buildings are built.
				Toolbox.ForEachShadowNodeSetVisible(common["Building_5Ani"], false);
			}
		}

		public override void ConstructKeyBuilding(int buildingId, KBDialogScenario kbDialogScenario)
		{
			base.ConstructKeyBuilding(buildingId, kbDialogScenario);
			if (buildingId == 0) {
				// The action runs when the building animation reaches this marker. It then sets
				// the new etch picture after a 0.1 s delay.
				keyBuildings[0].Widget.Markers["ChangeEtchPicHere"].CustomAction = () => {
					map.Tasks.Add(Task.Delay(0.1f, () => {
						Toolbox.SetEtchTexture(map["Building_1Ani"]["Char_Etch"], Toolbox.EtchTexture.ExchangeMachine, false);
					}));
				};
			}
		}

		IEnumerator<object> OpenFirstLevelTask()
		{
			// Same pattern as the arrival flow: one frame of drag lock, then 0.5 s of blocked
			// input before the snapshot and the click on the first bullet.
			using (new LockingFrame(Root)) {
				camera.SetDragLock(true);
				yield return null;
				camera.SetDragLock(false);
				yield return 0.5f;
			}
			TakeMapSnapshot();
			bullets[0].OnClick();
		}
	}
}
