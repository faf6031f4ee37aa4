/*
 * Lets the player pick one cheat button and then click a board cell to put that bonus item there,
 * counting each placement in the level play summary. The constructor makes every Button in the
 * buttons container toggle the selection, moving one shared highlight widget onto the chosen
 * button. Update, hooked to root.Updating, locks the board while the panel is shown, open and has
 * a selection, and turns a mouse press on a valid cell into a SetBonus call. OrientationChanged
 * sets the slide direction and relays out the buttons for the current orientation.
 */
using Match.Analytics.Types;

using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class CheatsPanel
	{
		Widget root;
		Widget highlight;
		Button activeButton;
		SlideController slideCtl;
		PlayBoard board;
		LevelPlaySummary levelPlaySummary;
		
		public CheatsPanel(Widget root, PlayBoard board, LevelPlaySummary levelPlaySummary)
		{
			this.root = root;
			this.board = board;
			this.levelPlaySummary = levelPlaySummary;
			// Starts hidden; callers show it through Visible.
			root.Visible = false;
			
			var panel = root.Find<Widget>("CheatsPanel");
			slideCtl = new SlideController(panel, root.Find<Widget>("CheatsPanelDragButton"), 713.0f, Vector2.Down, panel);
			
			highlight = root.Find<Widget>("Highlight");
			// Detached so the highlight is seen only after SetupButton attaches it to the active
			// button.
			highlight.Unlink();
			
			foreach (Node node in root["CheatsButtonsContainer"].Nodes) {
				if (node is Button) {
					SetupButton(node as Button);
				}
			}
			
			// Run once here so the drag direction and button layout match the orientation at
			// construction time.
			OrientationChanged();
			root.Updating += Update;
		}
		
		public bool Visible {
			get { return root.Visible; }
			set { root.Visible = value; }
		}
		
		public bool Opened {
			get { return !slideCtl.IsClosed; }
			set {
				if (value) {
					slideCtl.Open();
				} else {
					slideCtl.Close();
				}
			}
		}

		public void OrientationChanged()
		{
			slideCtl.DragDirection = The.Application.IsPortraitOrientation ? Vector2.Left : Vector2.Down;
			Toolbox.ArrangeChildren(root["CheatsButtonsContainer"], false, 0.18f);
		}
		
		void SetupButton(Button button)
		{
			// Unlinking first keeps the single highlight node from having two parents. Clicking
			// the active button again clears the selection; clicking another button moves the
			// highlight to it.
			button.Clicked = () => {
				highlight.Unlink();
				if (activeButton == button) {
					activeButton = null;
				} else {
					activeButton = button;
					activeButton.AddNode(highlight);
					highlight.CenterOnParent();
				}
			};
		}

		void Update(float delta)
		{
			bool listen = root.Visible && Opened && activeButton != null;
			// Recomputed every frame, so closing the panel or clearing the selection frees the
			// board on the next update.
			board.CheatLocked = listen;
			
			if (listen && board.Frame.Input.WasMousePressed() && board.IsValidCell(board.GetMouseCell())) {
				bool anserted = false;
				var cell = board.GetCell(board.GetMouseCell());
				// Ids are checked one by one. An id that is none of these five leaves anserted
				// false, so the press plays the highlight's "Failed" animation and is not counted.
				if (activeButton.Id == "BtnVerticalBomb") {
					board.SetBonus(cell, ItemKind.VerticalBomb);
					anserted = true;
				}
				if (activeButton.Id == "BtnHorizontalBomb") {
					board.SetBonus(cell, ItemKind.HorizontalBomb);
					anserted = true;
				}
				if (activeButton.Id == "BtnAreaBomb") {
					board.SetBonus(cell, ItemKind.AreaBomb);
					anserted = true;
				}
				if (activeButton.Id == "BtnKite") {
					board.SetBonus(cell, ItemKind.Kite);
					anserted = true;
				}
				if (activeButton.Id == "BtnLightning") {
					board.SetBonus(cell, ItemKind.ItemFlashBombKind);
					anserted = true;
				}
				
				if (anserted) {
					levelPlaySummary.CheatsUsed++;
				} else {
					highlight.RunAnimation("Failed");
				}
			}
		}
	}
}
