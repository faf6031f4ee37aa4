/*
 * Shows a vertical list with one slot for every City value, cloned from a single prototype slot,
 * and moves a highlight with keys or the mouse wheel, wrapping at both ends. A key toggles focus
 * between the list and a cancel control. Releasing Space closes the dialog and passes the
 * highlighted city, or null in cancel mode, to the callback given at construction. selectedSlot
 * both indexes slots and drives the scroll offset, so the two must change together.
 */
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class CitySelector : Dialog
	{
		private List<Slot> slots;
		private Widget scroll;
		private Widget slotProto;
		private int selectedSlot;
		private bool cancelMode;
		private System.Action<City?> onExit;

		public CitySelector(System.Action<City?> onExit) : base("Shell/CitySelector", "Show", Layer.Dialog)
		{
			this.onExit = onExit;
			scroll = Root["Scroll"];
			slots = new List<Slot>();
			slotProto = scroll["Slot"];
			// Unlinking keeps the prototype itself out of the list; only its clones are added.
			slotProto.Unlink();
			var cities = Toolbox.GetEnumValues<City>().Reverse<City>();
			foreach (var c in cities) {
				var n = slotProto.Clone() as Widget;
				n["CityName"].Text = c.Id();
				scroll.AddNode(n);
				slots.Add(new Slot {
					Root = n,
					City = c
				});
				// Shifting the prototype down one slot height makes each next clone land below the
				// previous one.
				slotProto.Position += new Lime.Vector2(0, slotProto.Height);
			}
			for (var i = 0; i < slots.Count; i++) {
				slots[i].Root.RunAnimation(i == selectedSlot ? "Active" : "Inactive");
			}
			Root.Updating += Update;
		}

		private void Update(float delta)
		{
			if (!cancelMode && (Input.WasKeyPressed(Key.W) || Input.WasKeyPressed(Key.MouseWheelUp))) {
				slots[selectedSlot].Root.RunAnimation("ToInactive");
				if (selectedSlot > 0) {
					--selectedSlot;
					Scroll(-1);
				} else {
					// Wrapping from first to last scrolls by Count - 1 slots; with five slots that
					// is an offset of four heights.
					selectedSlot = slots.Count - 1;
					Scroll(slots.Count - 1);
				}
				slots[selectedSlot].Root.RunAnimation("ToActive");

			} else if (!cancelMode && (Input.WasKeyPressed(Key.S) || Input.WasKeyPressed(Key.MouseWheelDown))) {
				slots[selectedSlot].Root.RunAnimation("ToInactive");
				if (selectedSlot < slots.Count - 1) {
					++selectedSlot;
					Scroll(1);
				} else {
					selectedSlot = 0;
					Scroll(-(slots.Count - 1));
				}
				slots[selectedSlot].Root.RunAnimation("ToActive");

			} else if (!cancelMode && Input.WasKeyPressed(Key.A)) {
				slots[selectedSlot].Root.RunAnimation("ToInactive");
				Root["Window"].RunAnimation("FocusCancel");
				cancelMode = true;
			} else if (cancelMode && Input.WasKeyPressed(Key.D)) {
				slots[selectedSlot].Root.RunAnimation("ToActive");
				Root["Window"].RunAnimation("FocusCity");
				cancelMode = false;
			} else if (Input.WasKeyReleased(Key.Space)) {
				Close();
				if (cancelMode) {
					onExit(null);
				} else {
					onExit(slots[selectedSlot].City);
				}
			}
		}

		void Scroll(int slots)
		{
			// Stopping Root's tasks cancels a scroll still in progress before the new one starts.
			Root.Tasks.Stop();
			Root.Tasks.Add(ScrollTask(slots * slotProto.Height), null);
		}

		System.Collections.Generic.IEnumerator<object> ScrollTask(float offset)
		{
			// The animation runs from the old position (target minus offset) to the target, so
			// selectedSlot must already hold the new index.
			float position = selectedSlot * slotProto.Height;
			foreach (var value in Lime.Task.SqrtMotion(0.1f, position - offset, position)) {
				scroll.Position = new Lime.Vector2(0, -value);
				yield return null;
			}
		}

		private class Slot
		{
			public Widget Root;
			public City City;
		}
	}
}
