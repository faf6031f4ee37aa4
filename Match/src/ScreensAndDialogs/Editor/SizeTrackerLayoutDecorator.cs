/*
 * Wraps another layout and forwards every layout member to it unchanged, so the wrapped layout
 * does all measuring and arranging. The only addition is the SizeChanged event, raised after a
 * size change has been passed on, so subscribers can react to a widget's resize.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.Editor
{
	class SizeTrackerLayoutDecorator : Layout
	{
		public event Action<Widget, Vector2> SizeChanged;

		private ILayout target;
		
		public SizeTrackerLayoutDecorator(ILayout layout)
		{
			target = layout;
		}
		
		/// <summary>
		/// The wrapped layout handles the change first, so subscribers see it after the layout has
		/// been invalidated.
		/// </summary>
		public virtual void OnSizeChanged(Widget widget, Vector2 sizeDelta)
		{
			target.OnSizeChanged(widget, sizeDelta);
			SizeChanged?.Invoke(widget, sizeDelta);
		}
		
		public List<Rectangle> DebugRectangles { get { return target.DebugRectangles; } }
		
		public bool ConstraintsValid { get { return target.ConstraintsValid; } }
		
		public bool ArrangementValid { get { return target.ArrangementValid; } }
		
		/// <summary>
		/// Getting and setting both act on the wrapped layout, so its owner is the one this wrapper
		/// reports.
		/// </summary>
		public Widget Owner
		{
			get
			{
				return target.Owner;
			}
			set
			{
				target.Owner = value;
			}
		}
		
		public void ArrangeChildren()
		{
			target.ArrangeChildren();
		}
		
		public void InvalidateArrangement()
		{
			target.InvalidateArrangement();
		}
		
		public void MeasureSizeConstraints()
		{
			target.MeasureSizeConstraints();
		}
		
		public void InvalidateConstraintsAndArrangement()
		{
			target.InvalidateConstraintsAndArrangement();
		}
	}
}
