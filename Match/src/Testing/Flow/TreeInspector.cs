/*
 * A debug overlay for browsing a tree exposed by ITreeInspectorModel. It lists the current model's
 * items, shows details for the selected item, navigates into and up the tree, and can search. The
 * window is loaded from an asset, takes input exclusively while it is open, and can be folded or
 * dragged by its title bar. Two model slots, InitialModel and pickedModel, hold the roots for
 * search and picking, and currentModel points at whichever is shown. Picking hands control to the
 * OnPick coroutine, which returns a new model to show. Update runs each frame to handle dragging
 * and a debounced search.
 */
using Lime;
using System.Collections;
using System.Collections.Generic;

namespace Match.Testing.Flow
{	
	public class TreeInspector
	{
		public class ItemData
		{
			public string Text;
			public string MoreText;
		}

		public delegate IEnumerable<object> OnPickDelegate(TaskResult<ITreeInspectorModel> model);

		private float searchTextTypeTimer = -1;
		private string lastSearchText;
		private SimpleText textSearch;

		private Widget root;
		private Widget window;
		private bool dragging;
		private Vector2 dragStartPoint;
		private Vector2 dragOffset;
		private ListView nodeList;
		private Widget nodeListItemTemplate;
		private ITreeInspectorModel currentModel;
		private ITreeInspectorModel pickedModel;
		public ITreeInspectorModel InitialModel;
		private int currentItemIndex;
		private Widget btnUp;
		
		public Frame baseRoot;

		public OnPickDelegate OnPick;

		/// <summary>
		/// RestrictScope is called last, so from then on input is confined to the inspector until
		/// it is closed or picking starts.
		/// </summary>
		public TreeInspector(ITreeInspectorModel model)
		{
			baseRoot = (Frame)Node.CreateFromAssetBundle("Testing/tree_inspector", null, null, false);
			InitialModel = model;
			currentModel = InitialModel;
			root = baseRoot.GetRoot().AsWidget;
			root.Layer = 99;
			baseRoot.Id = "SKIP_tree_navigator";
			root["BtnClose"].Clicked = () => {
				baseRoot.Unlink();
				root.Input.DerestrictScope();
			};

			textSearch = root["TextSearch"] as SimpleText;
			lastSearchText = textSearch.Text;
			EditorHelper.Create(textSearch, 100, null);

			nodeListItemTemplate = root["ListItemTemplate"];
			// The template is removed from the tree, so it never shows itself; RefreshNodeList
			// clones it once per item.
			nodeListItemTemplate.Unlink();

			Widget btnFold = root["BtnFold"];
			Widget btnUnfold = root["BtnUnfold"];
			btnUp = root["BtnUp"];
			window = root["InspectorWindow"];
			nodeList = new ListView(root["NodeList"] as Frame);
			baseRoot.Updated += Update;
			RefreshNodeList();

			root["BtnPick"].Clicked = () => {
				// OnPick must be set before this button is used, because PickingTask calls it
				// directly.
				baseRoot.Tasks.Add(PickingTask());
			};

			btnFold.Clicked = () => {
				window.Visible = false;
				btnUnfold.Visible = true;
				btnUnfold.Position = btnFold.CalcPositionInSpaceOf(btnUnfold.ParentWidget);
			};

			btnUnfold.Clicked = () => {
				window.Visible = true;
				btnUnfold.Visible = false;				
			};

			// Going up selects the first item again, because the old index belongs to the deeper
			// level.
			btnUp.Clicked = () => {
				currentModel.NavigateUp();
				currentItemIndex = 0;
				RefreshNodeList();
			};

			root.Input.RestrictScope();
		}

		private IEnumerator<object> PickingTask()
		{
			window.Visible = false;
			// Input restriction is lifted while the OnPick coroutine runs, so clicks can reach
			// nodes outside the inspector. It is restored once the coroutine finishes, and the
			// model it produced then becomes both the picked and the current model.
			root.Input.DerestrictScope();
			var resultModel = new TaskResult<ITreeInspectorModel>();
			foreach (var item in OnPick(resultModel))
			{
				yield return item;
			}
			window.Visible = true;
			root.Input.RestrictScope();
			pickedModel = resultModel.Value;
			currentModel = pickedModel;
			RefreshNodeList();
		}

		private void RefreshNodeList()
		{
			// Rebuilds the whole list from currentModel each time. The item at currentItemIndex
			// also fills the info text.
			nodeList.Clear();
			(root["TextPath"] as RichText).Text = currentModel.Path;
			int n = currentModel.GetItemCount();
			for (int i = 0; i < n; i++)
			{
				ItemData data;
				var item = nodeListItemTemplate.Clone().AsWidget;
				currentModel.Data(i, out data);
				item["Text"].Text = data.Text;
				(item["Text"] as RichText).OverflowMode = TextOverflowMode.Minify; 
				if (i == currentItemIndex) 
				{ 
					(root["TextInfo"] as RichText).Text = data.MoreText; 
				}				
				// iClone holds this pass's index, so each click handler and update handler refers
				// to its own item.
				var iClone = i;
				item.HitTestTarget = true;
				item.Clicked = () => {
					currentModel.OnMakeCurrent(iClone);
					(root["TextInfo"] as RichText).Text = data.MoreText;
					item["CurrentMarkerGroup"].Visible = true;
					currentItemIndex = iClone;
				};
				// Checked every frame, so only the item at currentItemIndex shows its marker, even
				// after another item is clicked.
				item.Updated += (dt) => {
					item["CurrentMarkerGroup"].Visible = iClone == currentItemIndex;						
				};
				item["BtnEnter"].Clicked = () => {
					var newModel = currentModel.NavigateInto(iClone);
					if (newModel != null)
					{
						// The entered model is stored in the same slot that currentModel was
						// using, so InitialModel changes when browsing from the initial tree.
						// Search then starts from it.
						if (currentModel == pickedModel)
						{
							InitialModel = newModel;
							currentModel = InitialModel;
						}
						else
						{
							pickedModel = newModel;
							currentModel = pickedModel;
						}
					}
					currentItemIndex = 0;
					RefreshNodeList();
				};
				nodeList.Add(item);
			}
		}

		public void Update(float dt)
		{
			UpdateDrag(dt);
			UpdateSearchState(dt);
		}
		
		private void UpdateSearchState(float dt)
		{
			// A timer of -1 means idle. A text change sets it to 0, and it then counts up each
			// frame. Once 0.4 seconds pass with no further change, a search runs: text typed at 0
			// s and again at 0.3 s searches at about 0.7 s.
			if (searchTextTypeTimer >= 0) 
			{
				searchTextTypeTimer += dt;										
			}
			if (textSearch.Text != lastSearchText)
			{
				lastSearchText = textSearch.Text;
				searchTextTypeTimer = 0;
			}		
			if (searchTextTypeTimer > .4f)
			{
				searchTextTypeTimer = -1;
				// Search always starts from InitialModel, and its result replaces the picked
				// model.
				pickedModel = InitialModel.Search(lastSearchText);
				currentModel = pickedModel;
				RefreshNodeList();
			}
		}

		private void UpdateDrag(float dt)
		{
			var titleBar = baseRoot.GetRoot().AsWidget["TitleBar"].AsWidget;
			var mousePosition = baseRoot.Input.MousePosition;
			if (dragging)
			{
				// The window is moved before the press is checked, so it does not jump on the
				// frame the drag begins.
				window.Position = mousePosition + dragOffset;
			}			
			// A press on the title bar starts a drag unless it is on the up button, which sits
			// over the title bar. The offset keeps the grab point fixed relative to the window.
			if (baseRoot.Input.WasKeyPressed(Key.Touch0) && titleBar.IsMouseOver() && !btnUp.IsMouseOver())
			{
				dragging = true;
				dragStartPoint = mousePosition;
				dragOffset = window.CalcPositionInSpaceOf(this.root) - dragStartPoint;
			}			
			if (baseRoot.Input.WasKeyReleased(Key.Touch0) && dragging)
			{
				dragging = false;
			}
		}
	}
}
