/*
 * Turns a node's authored fall animation to face an item's actual fall direction. Each instance
 * registers in the item's adjuster dictionary under the node id and hooks the widget's Updating
 * and Updated events. Update eases a rotation and a horizontal blend factor toward the current
 * direction, and Transform rewrites the animated position and scale with them, only up to the
 * SoftDropped marker or within the MatchFalling range.
 */
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class FallAnimationAdjuster {
		Item item;
		Node node;
		Direction dir;
		float rotation;
		float horFactor;
		Vector2? cachedPosition;
		Vector2? cachedScale;
		readonly int softDroppedFrame;
		readonly int matchFallingFrameStart;
		readonly int matchFallingFrameEnd;

		public FallAnimationAdjuster(Item item, Node node)
		{
			this.item = item;
			this.node = node;
			// Without a cell this is Down; a falling cell uses the inverse of its current fall
			// source, otherwise the cell's own fall direction.
			dir = item.cell != null ? (item.cell.state == CellState.Falling ? item.cell.currentFallSource.Inverse() : item.cell.FallDirection) : Direction.Down;
			rotation = dir.ToAngleDeg();
			horFactor = (dir == Direction.Down || dir == Direction.Up) ? 0 : 1;
			node.AsWidget.Updating += Update;
			node.AsWidget.Updated += Transform;
			if (item.FallAnimationAdjusters == null) {
				item.FallAnimationAdjusters = new Dictionary<string, FallAnimationAdjuster>();
			}
			// Dictionary.Add throws if an adjuster for a node with the same id is already
			// registered on this item.
			item.FallAnimationAdjusters.Add(node.Id, this);

			softDroppedFrame = node.Parent.Markers.Find("SoftDropped").Frame;
			matchFallingFrameStart = node.Parent.Markers.Find("MatchFalling").Frame;
			matchFallingFrameEnd = node.Parent.Markers.Find("MatchFallingEnd").Frame;
		}

		void Update(float delta)
		{
			if (item.cell != null && item.cell.state == CellState.Falling) {
				dir = item.cell.currentFallSource.Inverse();
			}
			rotation = Toolbox.MoveAngleTo(rotation, dir.ToAngleDeg(), delta * 700);
			var newHorFactor = (dir == Direction.Down || dir == Direction.Up) ? 0 : 1;
			// horFactor heads for 0 on vertical and 1 on horizontal directions by delta * 6,
			// clamped at the target; with delta 0.05 a switch from Down to Left takes four updates
			// (0.3, 0.6, 0.9, 1).
			if (horFactor < newHorFactor) {
				horFactor = (horFactor + delta * 6).Min(newHorFactor);
			} else if (horFactor > newHorFactor) {
				horFactor = (horFactor - delta * 6).Max(newHorFactor);
			}
		}

		void Transform(float delta)
		{
			// Caching only while the parent runs keeps the authored values; a stopped animation
			// would otherwise hand back the already rewritten position and scale.
			if (node.Parent.IsRunning) {
				cachedPosition = node.AsWidget.Position;
				cachedScale = node.AsWidget.Scale;
			}
			if (IsInEffect && cachedScale.HasValue) {
				SetPositionHelper(cachedPosition.Value);
				SetScaleHelper(cachedScale.Value);
			}
		}

		public void BlendInto(string animation)
		{
			Board.BlendInto(node, animation, cachedPosition, cachedScale);
		}

		bool IsInEffect => node.Parent.AnimationFrame <= softDroppedFrame
			|| (node.Parent.AnimationFrame >= matchFallingFrameStart && node.Parent.AnimationFrame <= matchFallingFrameEnd);

		void SetPositionHelper(Vector2 value)
		{
			var mat = Matrix32.Transformation(
				new Vector2(46.5f),
				Vector2.One,
				(rotation - 90).DegToRad(),
				Vector2.Zero
			);
			node.AsWidget.Position = mat.TransformVector(value);
		}

		void SetScaleHelper(Vector2 value)
		{
			var c = 1 - horFactor;
			// horFactor 0 keeps (X, Y), 1 swaps it to (Y, X), and 0.5 gives both axes (X + Y) / 2.
			node.AsWidget.Scale = new Vector2(horFactor, c) * value.Y + new Vector2(c, horFactor) * value.X;
		}
	}
}
