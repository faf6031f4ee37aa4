/*
 * Raises Focused when the global focus moves onto the watched widget; Update must be polled and
 * fires once per change, not while focus stays.
 */
using Lime;
using System;

namespace Match
{
	public class FocusedListener
	{
		private readonly Widget widget;
		private Widget prevFocused;

		public FocusedListener(Widget widget)
		{
			this.widget = widget;
		}

		public event Action Focused;

		public void Update()
		{
			if (prevFocused != Widget.Focused)
			{
				prevFocused = Widget.Focused;
				if (prevFocused == widget)
				{
					Focused?.Invoke();
				}
			}
		}
	}
}
