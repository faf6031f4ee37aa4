using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// A panel that slides out by a fixed distance along its drag direction and back. A tap on
	/// the handle toggles it; it starts closed.
	/// </summary>
	public class SlideController
	{
		readonly Widget moved;
		readonly float distance;
		readonly Vector2 closedPosition;
		Vector2 dragDirection;

		public SlideController(Widget panel, Widget handle, float distance, Vector2 dragDirection, Widget moved)
		{
			this.moved = moved ?? panel;
			this.distance = distance;
			this.dragDirection = dragDirection;
			closedPosition = this.moved.Position;
			IsClosed = true;
			handle.Clicked += () => {
				if (IsClosed) {
					Open();
				} else {
					Close();
				}
			};
		}

		public bool IsClosed { get; private set; }

		public Vector2 DragDirection
		{
			get => dragDirection;
			set {
				dragDirection = value;
				UpdatePosition();
			}
		}

		public void Open()
		{
			IsClosed = false;
			UpdatePosition();
		}

		public void Close()
		{
			IsClosed = true;
			UpdatePosition();
		}

		void UpdatePosition()
		{
			moved.Position = IsClosed ? closedPosition : closedPosition + dragDirection * distance;
		}
	}
}
