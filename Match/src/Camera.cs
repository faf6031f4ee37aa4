/*
 * Pans and zooms a map widget inside a root widget: map.Scale is kept at 1/viewScale, and
 * SetMapPosition shifts the map so that viewPos appears at the centre of the root. While a camera
 * widget is set, Update copies that widget's centre and scale every frame. Otherwise the DragTask
 * coroutine drives the view each frame, handling drags, flings, easing toward a target scale,
 * vertical flights to a target and spring-back at the bounds. StackLayout places every child in
 * the same padded content area and sizes its owner from the largest child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class Camera
	{
		/// <summary>
		/// While non-null, Update follows this widget, ZoomAndFlyTo refuses to fly, and DragTask
		/// will not start a new drag.
		/// </summary>
		Widget cameraWidget;
		readonly Widget root;
		readonly Widget map;
		private Vector2 viewSpeed;
		/// <summary>
		/// Map-space point shown at the centre of the root widget.
		/// </summary>
		private Vector2 viewPos;
		/// <summary>
		/// Map units per screen unit, so larger values show more of the map; the on-screen size of
		/// the view in map units is root.Size * viewScale.
		/// </summary>
		private float viewScale;
		private float targetViewScale;
		private float flyingToViewTargetSpeed = 100;
		private bool flyingToViewTarget;
		private bool dragging;
		private Vector2 viewTarget;
		private bool isScalingSlow;
		DragGesture dragGesture;
		private bool zooming;
		private float zoomDistance;
		Vector2 mapLimit = Vector2.Zero;
		const int DragHistorySize = 3;
		const float FlyingSpeedDampTime = 0.3f;

		public float ViewScale => viewScale;
		public float TargetScale => targetViewScale;

		Vector2 initialDragPoint;
		Vector2 dragPoint;
		/// <summary>
		/// Per-frame view movements, newest at index 0, shifted one slot each frame; averaged with
		/// dragTimeHistory to get the fling speed on release.
		/// </summary>
		readonly Vector2[] dragHistory;
		readonly float[] dragTimeHistory;
		/// <summary>
		/// A gesture has begun but has not yet been recognized as a drag.
		/// </summary>
		bool beginDragging;
		bool lockDragging;
		/// <summary>
		/// Set when a gesture ends on the frame it is recognized, so the next iteration finishes
		/// the drag and computes the fling.
		/// </summary>
		bool shouldStopDragSincePrevFrame;

		/// <summary>
		/// Seconds left to count down; while positive, it scales down the flight speed in DragTask.
		/// </summary>
		float flyingSpeedDampTime;

		public bool IsInFlight => flyingToViewTarget;

		public Vector2 Position => viewPos;

		public Camera(Widget root, Widget map)
		{
			this.root = root;
			this.map = map;
			dragHistory = new Vector2[DragHistorySize];
			dragTimeHistory = new float[DragHistorySize];
		}

		/// <summary>
		/// Takes no action unless a camera widget is set. A NaN position or scale is logged, and
		/// the previous value is kept.
		/// </summary>
		public void Update(float delta)
		{
			if (cameraWidget == null) {
				return;
			}
			dragging = false;
			flyingToViewTarget = false;
			// The widget's local centre is mapped into the space of the map's "Map" child.
			var pos = cameraWidget.CalcTransitionToSpaceOf(map["Map"]) * (cameraWidget.Size * 0.5f);
			if (!Toolbox.IsNaN(pos.X) && !Toolbox.IsNaN(pos.Y)) {
				viewPos = pos;
			} else {
				Logger.Write("NAN camera position during animation sequence!");
			}
			viewSpeed = Vector2.Zero;
			float scale = ((cameraWidget.Scale.X + cameraWidget.Scale.Y) / 2f).Clamp(The.Config.MapScaleMin, The.Config.MapScaleMax);
			if (!Toolbox.IsNaN(scale)) {
				viewScale = scale;
				targetViewScale = scale;
			} else {
				Logger.Write("NAN camera scale during animation sequence!");
			}
			map.Scale = new Vector2(1f / viewScale, 1f / viewScale);
			SetMapPosition(viewPos, viewScale);
		}

		public bool IsFollowingWidget => cameraWidget != null;

		public void SetCameraWidget(Widget widget)
		{
			cameraWidget = widget;
		}

		/// <summary>
		/// Example: a map width of 2000 and a world width of 1000 give viewScale 2; a root of
		/// 800x600 then gives a view of 1600x1200, and viewPos.X is 800, the left edge. Y keeps its
		/// old value, clamped into range.
		/// </summary>
		public void ResetView()
		{
			viewScale = map.Width / ((Widget)The.World).Width;
			var viewSize = root.Size * viewScale;
			var halfViewSize = viewSize / 2;
			var worldEnd = map.Size - (viewSize / 2);

			viewPos.X = viewSize.X / 2f;
			viewPos.X = Mathf.Clamp(viewPos.X, halfViewSize.X, worldEnd.X);
			viewPos.Y = Mathf.Clamp(viewPos.Y, halfViewSize.Y, worldEnd.Y);
			map.Scale = new Vector2(1f / viewScale, 1f / viewScale);
			SetMapPosition(viewPos, viewScale);
		}

		public bool ZoomAndFlyTo(Widget w, float scale = -1)
		{
			var target = w.CalcTransitionToSpaceOf(map["Map"]) * (w.Size / 2);
			return ZoomAndFlyTo(target, scale);
		}

		public bool IsDragLocked => lockDragging;

		/// <summary>
		/// Returns false while following a widget, or when no flight was in progress and the view
		/// already sits within 0.001 of the target; in the second case flyingToViewTarget is still
		/// set. A scale of zero or less keeps the current target scale.
		/// </summary>
		public bool ZoomAndFlyTo(Vector2 position, float scale, bool scaleSlow = false)
		{
			if (cameraWidget != null) {
				return false;
			}
			bool isFlying = true;
			isScalingSlow = scaleSlow;
			viewTarget = position;
			if (scale > 0f) {
				targetViewScale = scale;
			}
			var viewSize = root.Size * targetViewScale;
			var halfViewSize = viewSize / 2;
			var worldEnd = map.Size - (viewSize / 2);
			// The target is clamped so that the view stays inside the map at the target scale.
			// Example: a root of 800x600, scale 1 and a map of 1000x3000 limit X to [400,600] and
			// Y to [300,2700].
			viewTarget.X = Mathf.Clamp(viewTarget.X, halfViewSize.X, worldEnd.X);
			viewTarget.Y = Mathf.Clamp(viewTarget.Y, halfViewSize.Y, worldEnd.Y);
			if (!flyingToViewTarget && Mathf.Abs(viewPos.X - viewTarget.X) < 0.001f && Mathf.Abs(viewPos.Y - viewTarget.Y) < 0.001f) {
				isFlying = false;
			}
			flyingToViewTarget = true;
			flyingToViewTargetSpeed = 100f;
			return isFlying;
		}

		/// <summary>
		/// Without the flag, a running flight continues toward its old viewTarget.
		/// </summary>
		public void SetView(Vector2 position, float scale, float targetScale, bool requiredToStopFlyingToTarget = false)
		{
			if (requiredToStopFlyingToTarget) {
				flyingToViewTarget = false;
				viewTarget = position;
			}
			viewPos = position;
			viewScale = scale;
			targetViewScale = targetScale;
		}

		public void SetDragLock(bool value)
		{
			lockDragging = value;
		}

		public void ZoomOut()
		{
			isScalingSlow = false;
			this.targetViewScale = The.Config.MapScaleMin;
		}

		public void ZoomIn()
		{
			isScalingSlow = false;
			this.targetViewScale = The.Config.MapScaleMax;
		}


		public bool IsOverdraggedToTop { get; private set; }
		public bool IsOverdraggedToBottom { get; private set; }
		public bool IsHorizontalDragAllowed = false;

		/// <summary>
		/// Must be stepped once per frame. The gesture is added once, so IsHorizontalDragAllowed
		/// only matters when the task starts.
		/// </summary>
		public IEnumerator<object> DragTask()
		{
			map.Gestures.Add(dragGesture = new DragGesture(0, IsHorizontalDragAllowed ? DragDirection.Any : DragDirection.Vertical, true, 5f));
			while (true) {
				var useViewScale = viewScale;
				var viewSize = root.Size * useViewScale;
				// Bounds for the view centre: scroll is the minimum and worldEnd the maximum.
				// Example: root 800x600, viewScale 1, map 800x2000 and zero mapLimit give scroll
				// (400,444) and worldEnd (400,1640).
				var safeScrollTop = new Vector2(0, viewSize.Y * 0.24f);
				var safeScrollBottom = new Vector2(0, viewSize.Y * 0.1f);
				var scroll = mapLimit + (viewSize / 2) + safeScrollTop;
				var worldEnd = map.Size - (viewSize / 2) - safeScrollBottom;
				bool discardDragging = dragGesture.WasEnded() || lockDragging || shouldStopDragSincePrevFrame;

				if (shouldStopDragSincePrevFrame) {
					shouldStopDragSincePrevFrame = false;
				}

				if (discardDragging && beginDragging) {
					beginDragging = false;
				}
				if (discardDragging && dragging) {
					dragging = false;
					Vector2 totalDelta = Vector2.Zero;
					float totalTime = 0;
					// Fling speed is the total movement over the total time of the last three
					// frames. Example: steps of 10, 12 and 8 over 0.016 s each give 30/0.048 = 625
					// units/s, which is kept because it is above 30.
					for (int i = 0; i < DragHistorySize; i++) {
						totalDelta += dragHistory[i];
						totalTime += dragTimeHistory[i];
					}
					if (totalTime > 0.01f) {
						Vector2 speed = totalDelta / totalTime;
						if (speed.Length > 30) {
							viewSpeed = speed;
						}
					}
				}

				if (dragGesture.WasBegan() && !lockDragging && cameraWidget == null && !beginDragging) {
					beginDragging = true;
					initialDragPoint = dragGesture.MousePressPosition;
					for (int i = 0; i < DragHistorySize; i++) {
						dragHistory[i] = Vector2.Zero;
						dragTimeHistory[i] = 0;
					}
					dragPoint = dragGesture.MousePressPosition;
					viewSpeed = Vector2.Zero;
				}

				// On recognition the view jumps by the whole offset from the press point to the
				// current pointer, so the movement made before recognition is not lost.
				if (beginDragging && dragGesture.WasRecognized()) {
					dragPoint = initialDragPoint;
					var prev = viewPos;
					viewPos = viewPos + ((initialDragPoint - dragGesture.MousePosition) * useViewScale);
					SetMapPosition(viewPos, useViewScale);

					for (int i = DragHistorySize - 1; i > 0; i--) {
						dragHistory[i] = dragHistory[i - 1];
						dragTimeHistory[i] = dragTimeHistory[i - 1];
					}
					dragHistory[0] = viewPos - prev;
					dragTimeHistory[0] = Task.Current.Delta;

					// A gesture that ends on the same frame it is recognized skips the wait and is
					// finished by the end handling below.
					if (!dragGesture.WasEnded()) {
						yield return null;
					}

					dragPoint = dragGesture.MousePosition;
					if (dragGesture.WasEnded()) {
						dragging = true;
						beginDragging = false;
						shouldStopDragSincePrevFrame = true;
						yield return null;
						continue;
					}
					beginDragging = false;
					dragging = true;
				}

				if (zooming && ((map.Input.WasKeyReleased(Key.Touch1)) || !dragging)) {
					if (!flyingToViewTarget) {
						zooming = false;
						// Snaps to one of min, midpoint or max. Example: with min 1 and max 3,
						// target 3 and current scale 1.4, nearestIndex is 2 and nearestIndexScale
						// is 0, so the index steps to 1 and the target becomes 2.
						List<float> scales = new List<float>{ The.Config.MapScaleMin, ((The.Config.MapScaleMin + The.Config.MapScaleMax) * 0.5f), The.Config.MapScaleMax  };
						int nearestIndex = 0;
						int nearestIndexScale = 0;
						for (int i = 0; i < scales.Count; ++i) {
							if (Math.Abs(targetViewScale - scales[i]) < Math.Abs(targetViewScale - scales[nearestIndex])) {
								nearestIndex = i;
							}
							if (Math.Abs(viewScale - scales[i]) < Math.Abs(viewScale - scales[nearestIndexScale])) {
								nearestIndexScale = i;
							}
						}
						var nextNearestIndex = nearestIndex + Math.Sign(nearestIndexScale - nearestIndex);
						targetViewScale = scales[nextNearestIndex];
					}
				}

				if (zooming) {
					isScalingSlow = false;
					var newTouchPosition = map.Input.GetTouchPosition(1);
					var newDraggingDistance = (dragGesture.MousePosition - newTouchPosition).Length;
					// Spreading the fingers by 250 pixels lowers viewScale by 1, which zooms in.
					var zoomDelta = (newDraggingDistance - zoomDistance) / 250f;
					zoomDistance = newDraggingDistance;
					viewScale = viewScale - zoomDelta;
				} else {
					// The easing rate grows with the gap. Example: a gap of 0.5 moves the scale at
					// 5 per second, or 0.5 per second in slow mode.
					var cameraSpeedup = 1.0f + (targetViewScale - viewScale).Abs() * 8f;
					if (isScalingSlow) {
						cameraSpeedup *= 0.1f;
					}
					if (viewScale < targetViewScale) {
						viewScale = Mathf.Min(viewScale + (Task.Current.Delta * cameraSpeedup), targetViewScale);
					}
					if (viewScale > targetViewScale) {
						viewScale = Mathf.Max(viewScale - (Task.Current.Delta * cameraSpeedup), targetViewScale);
					}
				}


				// When the allowed range is inverted, both bounds collapse to a 10-unit band
				// around its midpoint, so the spring pulls the view there.
				if (scroll.Y > worldEnd.Y) {
					// if the content is smaller than view, stretch the bounds a little in order to bounce back later,
					// this additional indent will be the point to bounce
					float center = (0.5f * (worldEnd.Y + scroll.Y));
					scroll.Y = center - 5.0f;
					worldEnd.Y = center + 5.0f;
				}

				if (beginDragging || dragging) {
					var drag = (dragPoint - dragGesture.MousePosition) * useViewScale;
					dragPoint = dragGesture.MousePosition;

					// Rubber-band factor: moving further past a bound is damped linearly, reaching
					// zero at 500 units past it horizontally and 250 vertically. Example: 125
					// units above the top gives 0.5. While only beginDragging, the history is
					// updated but the view does not move.
					var horledge = Vector2.One;
					if (viewPos.X < scroll.X && drag.X < 0) {
						horledge.X = 1.0f - Mathf.Clamp((scroll.X - viewPos.X) / 500f, 0f, 1f);
					} else if (viewPos.X > worldEnd.X && drag.X > 0) {
						horledge.X = 1.0f - Mathf.Clamp((viewPos.X - worldEnd.X) / 500f, 0f, 1f);
					}
					if (viewPos.Y < scroll.Y && drag.Y < 0) {
						horledge.Y = 1.0f - Mathf.Clamp((scroll.Y - viewPos.Y) / 250f, 0f, 1f);
					} else if (viewPos.Y > worldEnd.Y && drag.Y > 0) {
						horledge.Y = 1.0f - Mathf.Clamp((viewPos.Y - worldEnd.Y) / 250f, 0f, 1f);
					}

					if (dragging) {
						viewPos += drag * horledge;
						flyingToViewTarget = false;
					}

					for (int i = DragHistorySize - 1; i > 0; i--) {
						dragHistory[i] = dragHistory[i - 1];
						dragTimeHistory[i] = dragTimeHistory[i - 1];
					}
					dragHistory[0] = drag * horledge;
					dragTimeHistory[0] = Task.Current.Delta;
				}
				// Flights move only vertically. Example: 400 units away at base speed 100 gives
				// sqrt(400)*100+20 = 2020 units/s. The flight ends on arrival, or when the next
				// step would leave the bounds, in which case the view stays where it is.
				if (flyingToViewTarget) {
					var dif = viewTarget - viewPos;
					dif.X = 0;
					var len = dif.Length;
					dif = dif.Normalized;
					float speed = flyingToViewTargetSpeed;
					if (flyingSpeedDampTime > 0) {
						speed *= 1 - Math.Min(flyingSpeedDampTime / FlyingSpeedDampTime, 1);
					}
					speed = Mathf.Sqrt(len) * speed + 20;
					var delta = speed * Task.Current.Delta;
					var newViewPos = delta * dif + viewPos;
					var isOutOfBound = newViewPos.Y < scroll.Y || newViewPos.Y > worldEnd.Y || newViewPos.X < scroll.X || newViewPos.X > worldEnd.X;
					if ((delta >= len) || isOutOfBound) {
						if (!isOutOfBound) {
							viewPos = viewTarget;
						}
						flyingToViewTarget = false;
					} else {
						viewPos += dif * delta;
						viewPos.X = viewPos.X.Clamp(scroll.X, worldEnd.X);
						viewPos.Y = viewPos.Y.Clamp(scroll.Y, worldEnd.Y);
					}
				}

				flyingSpeedDampTime = Math.Max(flyingSpeedDampTime - Task.Current.Delta, 0);

				// Outside a bound, any speed pointing further out is cut by 30 (X) or 50 (Y) times
				// itself per second, and an outward push of 2000 plus 50 per unit of overshoot is
				// added. Example: 20 units above the top gives 3000 units/s².
				if (!dragging && cameraWidget == null) {
					// Correct viewSpeed to respect scroll bounds.
					if (viewPos.X < scroll.X) {
						if(viewSpeed.X < 0) {
							viewSpeed.X += Mathf.Abs(viewSpeed.X) * 30f * Task.Current.Delta;
						}
						var scrollDifference = (scroll.X - viewPos.X) * 50f;
						viewSpeed.X += (2000 + scrollDifference) * Task.Current.Delta;
					} else if (viewPos.X > worldEnd.X) {
						if(viewSpeed.X > 0) {
							viewSpeed.X -= Mathf.Abs(viewSpeed.X) * 30f * Task.Current.Delta;
						}
						var scrollDifference = (worldEnd.X - viewPos.X) * 50f;
						viewSpeed.X += (-2000 + scrollDifference) * Task.Current.Delta;
					}
					if (viewPos.Y < scroll.Y) {
						if(viewSpeed.Y < 0) {
							viewSpeed.Y += Mathf.Abs(viewSpeed.Y) * 50f * Task.Current.Delta;
						}
						var scrollDifference = (scroll.Y - viewPos.Y) * 50f;
						viewSpeed.Y += (2000 + scrollDifference) * Task.Current.Delta;
					} else if (viewPos.Y > worldEnd.Y) {
						if(viewSpeed.Y > 0) {
							viewSpeed.Y -= Mathf.Abs(viewSpeed.Y) * 50f * Task.Current.Delta;
						}
						var scrollDifference = (worldEnd.Y - viewPos.Y) * 50f;
						viewSpeed.Y += (-2000 + scrollDifference) * Task.Current.Delta;
					}
				}

				IsOverdraggedToTop = dragging && viewPos.Y < scroll.Y;
				IsOverdraggedToBottom = dragging && viewPos.Y > worldEnd.Y;

				// X is always held inside the bounds. Y is held inside only while following a
				// widget; otherwise it may overshoot up to the safe margins, as limited below.
				viewPos += viewSpeed * Task.Current.Delta;
				viewPos.X = viewPos.X.Clamp(scroll.X, worldEnd.X);
				if (cameraWidget != null)
					viewPos.Y = viewPos.Y.Clamp(scroll.Y, worldEnd.Y);

				bool isViewInBounds = viewPos.X >= scroll.X && viewPos.Y >= scroll.Y && viewPos.X <= worldEnd.X && viewPos.Y <= worldEnd.Y;
				var speedVector = viewSpeed.Length;
				// Friction is 1000 plus three times the speed per second, doubled outside the
				// bounds. Example: 625 units/s at 0.016 s loses 46. Below 10 units/s inside the
				// bounds, the view stops.
				var decreaseMagnitude = 1000f + speedVector * 3;
				if (!isViewInBounds) {
					decreaseMagnitude *= 2;
				}
				speedVector = Math.Max(speedVector - (decreaseMagnitude * Task.Current.Delta), 0f);
				// Speed is only zeroed inside bounds; outside, it keeps the spring's direction
				// with the magnitude floored at zero.
				if (speedVector < 10 & isViewInBounds) {
					viewSpeed = Vector2.Zero;
				} else {
					viewSpeed = viewSpeed.Normalized * speedVector;
				}
				viewPos.Y = Mathf.Clamp(viewPos.Y, scroll.Y - safeScrollTop.Y, worldEnd.Y + safeScrollBottom.Y);

				// apply
				map.Scale = new Vector2(1f / useViewScale, 1f / useViewScale);
				SetMapPosition(viewPos, useViewScale);
				yield return null;
			}
		}

		/// <summary>
		/// Puts viewPos at the root's centre, then clamps so that the scaled map still covers the
		/// root; map.Scale must already be set, because the clamp reads it.
		/// </summary>
		void SetMapPosition(Vector2 viewPos, float viewScale)
		{
			map.Position = Mathf.Clamp(((root.Size * viewScale * 0.5f) - viewPos) / viewScale, -map.Size * map.Scale + root.Size, Vector2.Zero);
		}

		/// <summary>
		/// If any view value is NaN, resets to focusOn's position (or zero) at the minimum scale
		/// and clears drag and zoom state; a flight in progress is not cancelled.
		/// </summary>
		public void CheckForBrokenValues(Widget focusOn)
		{
			if (Toolbox.IsNaN(viewPos.X) || Toolbox.IsNaN(viewPos.Y) || Toolbox.IsNaN(viewSpeed.X) || Toolbox.IsNaN(viewSpeed.Y) ||
				Toolbox.IsNaN(viewScale) || Toolbox.IsNaN(targetViewScale) ||
				(flyingToViewTarget && (Toolbox.IsNaN(viewTarget.X) || Toolbox.IsNaN(viewTarget.Y))) || 
				(zooming && Toolbox.IsNaN(zoomDistance))) {
				Vector2 position = Vector2.Zero;
				if (focusOn != null) {
					position = focusOn.Position;
				}
				viewPos = position;
				viewSpeed = Vector2.Zero;
				viewScale = The.Config.MapScaleMin;
				targetViewScale = The.Config.MapScaleMin;
				dragging = false;
				dragPoint = Vector2.Zero;
				initialDragPoint = Vector2.Zero;
				for (int i = 0; i < DragHistorySize; i++) {
					dragHistory[i] = Vector2.Zero;
					dragTimeHistory[i] = 0;
				}
				zooming = false;
				zoomDistance = 0f;
				Logger.Write("Recovered view settings from invalid values.");
			}
		}

		/// <summary>
		/// Each frame, moves viewPos.Y up toward a target that sits above it, never down. The step
		/// may grow by FlyingSpeedDampTime per frame only while the gap is widening; otherwise it
		/// is capped at the last step. Only viewPos changes here; the map moves when DragTask or
		/// Update applies it.
		/// </summary>
		public IEnumerator<object> FollowRibbonRollTask(Widget target)
		{
			float oldSpeed = 0;
			float oldPositionDelta = 0;
			while(true) {
				var position = target.Position;
				var currentPositionDelta = viewPos.Y - position.Y;
				var isPositionUpward = currentPositionDelta > oldPositionDelta;
				var maxSpeed = isPositionUpward ? oldSpeed + FlyingSpeedDampTime : oldSpeed;
				var speed = Mathf.Clamp(currentPositionDelta, 0, maxSpeed);
				viewPos.Y -= speed;
				oldSpeed = speed;
				oldPositionDelta = currentPositionDelta;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Overlays its children: each is laid out in the full content area, and the owner's sizes are
	/// the per-axis maximum over the children plus padding. With no children, the minimum size is
	/// zero and the maximum is unbounded. debugRectangles is refilled on every arrange, with the
	/// owner's cell alignment or the default one.
	/// </summary>
	public class StackLayout : Layout
	{
		private List<Rectangle> debugRectangles = new List<Rectangle>();

		public override void MeasureSizeConstraints()
		{
			ConstraintsValid = true;
			var children = GetChildren();
			if (children.Count == 0) {
				Owner.MinSize = Vector2.Zero;
				Owner.MaxSize = Vector2.PositiveInfinity;
			} else {
				var totalMinSize = new Vector2(children.Max(i => i.MinSize.X), children.Max(i => i.MinSize.Y));
				var totalMaxSize = new Vector2(children.Max(i => i.MaxSize.X), children.Max(i => i.MaxSize.Y));
				Owner.MinSize = totalMinSize + Owner.Padding;
				Owner.MaxSize = totalMaxSize + Owner.Padding;
			}
		}

		public override void ArrangeChildren()
		{
			ArrangementValid = true;
			debugRectangles.Clear();
			var outer = new Vector2(Owner.Padding.Left, Owner.Padding.Top);
			foreach (var child in GetChildren()) {
				Layout.LayoutWidgetWithinCell(child, outer, Owner.ContentSize,
					(Owner.LayoutCell ?? LayoutCell.Default).Alignment, debugRectangles);
			}
		}
	}
}
