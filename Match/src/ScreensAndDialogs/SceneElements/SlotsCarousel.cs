using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	/// <summary>
	/// Display N items at once and supports drag them.
	/// </summary>
	public class SlotsCarousel : SceneElement
	{
		/// <summary>
		/// The SlotsCarousel constructor.
		/// </summary>
		/// <param name="root">Root Lime Widget node on wich SlotsCarousel should be built.</param>
		/// <param name="getSlotsHandler">Function which should return the list of slots you want to show. Slot is a Widget.</param>
		/// <param name="getCurrentIndexHandler">Function which should return index of "current" slot. SlotsCarousel receives it in each frame.</param>
		/// <param name="changeCurrentHandler">Function which receives changed index of current slot. Call it each it each time when user changes the slot.</param>
		public SlotsCarousel(Widget root, Func<List<Widget>> getSlotsHandler, Func<int> getCurrentIndexHandler, Action<int> changeCurrentHandler) : base(root)
		{
			root.Tasks.Add(CarouselTask());

			IEnumerator<object> CarouselTask()
			{
				var placeholders = new Dictionary<int, Widget> {
					{ -3, Root["PlaceholderL3"] },
					{ -2, Root["PlaceholderL2"] },
					{ -1, Root["PlaceholderL1"] },
					{  0, Root["PlaceholderMid"] },
					{  1, Root["PlaceholderR1"] },
					{  2, Root["PlaceholderR2"] },
					{  3, Root["PlaceholderR3"] }
				};

				// The placeholders only mark layout positions, so they are unlinked and never
				// drawn.
				placeholders.Values.ToList().ForEach(p => p.Unlink());
				// One step in carousel positions is the distance between two outer placeholders;
				// every drag and every extrapolated slot position is scaled by it.
				var stepDelta = placeholders [3].Position - placeholders[2].Position;

				var slots = getSlotsHandler();
				slots.ForEach(s => Root.PushNode(s));

				var currentIndex = getCurrentIndexHandler();

				float changingVelocity = 0;
				float position = currentIndex;
				float startPosition = position;

				// Slot i is placed at placeholder i - position, so the current slot lands on the
				// middle placeholder.
				Update(-position);

				var gesture = new DragGesture(0, DragDirection.Horizontal, simultaneousRecognitionAllowed: false);
				Root.Gestures.Add(gesture);

				// 0 - waiting
				// 1 - scrolling by dragging
				int state = 0;

				while (true)
				{
					if (state == 0) {
						// Detecting the change
						if (getCurrentIndexHandler() != currentIndex) {
							
							// Initialize progressive animation
							changingVelocity = 0.15f;
							// The current index is re-read only while no drag is active, so an
							// outside change does not fight the user's finger.
							currentIndex = getCurrentIndexHandler();
							startPosition = position;
						}

						// Update the position
						if (changingVelocity > 0) {
							float d = Task.Current.Delta;
							changingVelocity = Math.Max(0, changingVelocity - d);

							if (changingVelocity > 0) {
								var t = changingVelocity / 0.15f;
								// This eases linearly from startPosition to currentIndex over 0.15
								// s; t runs from 1 down to 0, e.g. start 2, target 3, t 0.5 gives
								// 2.5.
								position = currentIndex + (startPosition - currentIndex) * t;
							}
							else {
								position = currentIndex;
							}

							Update(-position);
						}
					}

					// Recognize gesture
					if (gesture.WasRecognized()) {
						state = 1;
					}
					else if (gesture.WasChanged()) {
						var delta = gesture.MousePosition - gesture.MousePressPosition;
						// Dragging left by one stepDelta.X advances the position by one slot;
						// position itself changes only when the drag ends.
						var p = position - delta.X / stepDelta.X;
						Update(-p);
						// The index is rounded and clamped to [0, Count-1] even while the drag
						// overshoots the ends.
						currentIndex = NumericExtensions.Clamp(NumericExtensions.Round(p), 0, slots.Count - 1);
						changeCurrentHandler(currentIndex);
					}
					else if (state == 1) {
						// A gesture that stops without reporting an end still returns the carousel
						// to waiting.
						if (gesture.WasEnded() || (!gesture.IsRecognizing() && !gesture.IsChanging())) {
							state = 0;
							var d = gesture.MousePosition - gesture.MousePressPosition;
							position -= d.X / stepDelta.X;
							changingVelocity = 0.15f;
							startPosition = position;
							// The new position keeps the unclamped drag result as the start of the
							// ease, so overshooting past the ends animates back.
							changeCurrentHandler(NumericExtensions.Clamp(NumericExtensions.Round(position), 0, slots.Count - 1));
						}
					}

					yield return null;
				}

				void Update(float offset)
				{
					// Indices outside -3..3 are extrapolated by whole steps from the outermost
					// placeholder and keep its scale.
					void Placeholder(int index, out Vector2 p, out Vector2 s) {
						if (placeholders.ContainsKey(index)) {
							p = placeholders[index].Position;
							s = placeholders[index].Scale;
						} else if (index < 0) {
							p = placeholders[-3].Position + stepDelta * (index + 3);
							s = placeholders[-3].Scale;
						} else {
							p = placeholders[3].Position + stepDelta * (index - 3);
							s = placeholders[3].Scale;
						}
					}

					for (int i = 0; i < slots.Count; i++)
					{
						int index1 = i + (int)Math.Floor(offset);
						int index2 = i + (int)Math.Ceiling(offset);
						Placeholder(index1, out var p1, out var s1);
						Placeholder(index2, out var p2, out var s2);

						// Both position and scale blend between the floor and ceiling placeholders
						// by the fractional part of the offset.
						float t = (float)(offset - Math.Floor(offset));
						slots[i].Position = p1 + (p2 - p1) * t;
						slots[i].Scale = s1 + (s2 - s1) * t;
						((Button)slots[i]["BtnGetOverHere"]).Visible = i + NumericExtensions.Round(offset) != 0;
					}
				}
			}
		}
	}
}
