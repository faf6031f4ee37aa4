/*
 * Moves a referenced ribbon-roll widget along a spline and keeps its spin, its banking, its
 * colors, a camera and any extra widgets in step with it. Action and RollAnimation are trigger
 * properties: OnTrigger turns an Action key into a RibbonRollAction, and RollAnimation starts an
 * animation on Parent. Each Update calls UpdateRibbonRoll, which advances
 * splineAccurateLengthOffset toward the chosen entry of OnSplineAccurateLengths. It then converts
 * that offset to a polyline length through the SplineSegments table and positions and orients the
 * roll and its followers. The fields rollSpeed, rollTurnsRads, splineAccurateLengthOffset and
 * cameraHoldingTime carry state from one frame to the next. SplineSegments is read by this code
 * but never written by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;

namespace SpaceRanger
{

	/// <summary>
	/// The node draws nothing itself. It only repositions, rotates and recolors other nodes, which
	/// it finds through references resolved against Parent or against the roll widget.
	/// </summary>
	[TangerineRegisterNode]
	public class RibbonRollSplineGear : Node
	{
		private const string AnimationGroupName = "1. Animation";
		private const string RollOptionsGroupName = "2. Roll options";
		private const string SplineOptionsGroupName = "3. Spline options";
		private const string CameraOptionsGroupName = "4. Camera options";
		private const string ReferencesGroupName = "5. References";
		private const string ActionsGroupName = "6. Actions";

		/// <summary>
		/// One row of the length table. The lookup methods expect rows in increasing AccurateLength
		/// order, and each row gives the polyline length and colors reached at that accurate
		/// length. UV and Normal have no YuzuMember, so they are not serialized.
		/// </summary>
		public struct Segment
		{
			[YuzuMember]
			public float AccurateLength;
			[YuzuMember]
			public float PolylineLength;
			[YuzuMember]
			public Color4 Color;
			[YuzuMember]
			public Color4 ExtendedColor;
			public Vector2 UV;
			public Vector2 Normal;

			public Segment(float accurateLength, float polylineLength, Color4 baseColor, Color4 extendedColor,
				Vector2 uv, Vector2 normal)
			{
				AccurateLength = accurateLength;
				PolylineLength = polylineLength;
				Color = baseColor;
				ExtendedColor = extendedColor;
				UV = uv;
				Normal = normal;
			}
		}

		/// <summary>
		/// A widget that is placed at the roll's position every update. When AlongPathOrientation
		/// is set, its Rotation also follows the spline tangent, in degrees.
		/// </summary>
		public class ExtraWidgetReference
		{
			/// <summary>
			/// Lets the inspector edit the Id of WidgetRef as a plain string.
			/// </summary>
			[TangerineInspect]
			[TangerineKeyframeColor(4)]
			public string WidgetRefId
			{
				get => WidgetRef.Id;
				set => WidgetRef.Id = value;
			}

			[YuzuMember]
			[TangerineKeyframeColor(7)]
			public bool AlongPathOrientation { get; set; }


			[YuzuMember]
			[TangerineIgnore]
			public NodeReference<Widget> WidgetRef = new NodeReference<Widget>();
		}

		/// <summary>
		/// A mesh looked up under the roll widget. A positive ColorMultiplier lightens the segment
		/// color by that amount, and any other value darkens it by its absolute value.
		/// </summary>
		public class MeshColorMultiplierReference
		{
			[TangerineInspect]
			[TangerineKeyframeColor(4)]
			public string MeshRefId
			{
				get => MeshRef.Id;
				set => MeshRef.Id = value;
			}

			[YuzuMember]
			[TangerineKeyframeColor(7)]
			public float ColorMultiplier { get; set; }


			[YuzuMember]
			[TangerineIgnore]
			public NodeReference<Mesh3D> MeshRef = new NodeReference<Mesh3D>();
		}

		/// <summary>
		/// The numeric value of each member is stored in the low byte of an action key.
		/// </summary>
		enum RibbonRollActionType
		{
			Place,
			Animate,
		}

		class RibbonRollAction
		{
			public readonly RibbonRollActionType Type;
			public readonly int Point;

			private RibbonRollAction(RibbonRollActionType type, int point)
			{
				Type = type;
				Point = point;
			}

			/// <summary>
			/// Packs the type into bits 0–7 and the point index above them, then formats the result
			/// as decimal text. For example, Animate (1) at point 3 gives 1 | 3&lt;&lt;8 = 769, so
			/// the key is "769", and Place at point 0 gives "0".
			/// </summary>
			public static string GetActionKey(RibbonRollActionType type, int point)
			{
				return ((byte) type | point << 8).ToString();
			}

			/// <summary>
			/// Reverses GetActionKey. For "769", 769 &amp; 0xff = 1 gives Animate, and (769 &amp;
			/// 0xfffff00) &gt;&gt; 8 = 3 gives the point. The mask keeps bits 8–27, so point
			/// indexes up to 2^20−1 round-trip.
			/// </summary>
			public static RibbonRollAction GetActionByKey(string key)
			{
				// A null or empty key yields no action, so UpdateRibbonRoll stops moving the roll.
				if (string.IsNullOrEmpty(key)) {
					return null;
				}

				// Any other key must be decimal integer text; int.Parse throws FormatException
				// otherwise.
				int k = int.Parse(key);
				return new RibbonRollAction((RibbonRollActionType) (k & 0xff), (k & 0xfffff00) >> 8);
			}
		}

		/// <summary>
		/// UpdateRibbonRoll indexes this table through the three lookup methods below, and those
		/// methods treat an empty table as "no data".
		/// </summary>
		[YuzuMember]
		public List<Segment> SplineSegments;

		//*** ANIMATION
		[Trigger]
		[TangerineGroup(AnimationGroupName)]
		[TangerineDropDownListPropertyEditor(nameof(GetActions))]
		[TangerineKeyframeColor(15)]
		public string Action { get; set; }

		/// <summary>
		/// Handled in OnTrigger, which stops the animation started by the previous trigger before
		/// running the newly named one on Parent.
		/// </summary>
		[Trigger]
		[TangerineGroup(AnimationGroupName)]
		[TangerineDropDownListPropertyEditor(nameof(GetRollAnimations))]
		[TangerineKeyframeColor(1)]
		public string RollAnimation { get; set; }

		//*** ROLL OPTIONS
		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public float RollAcceleration { get; set; }

		/// <summary>
		/// Each Animate frame clamps the magnitude of rollSpeed to the range [RollMinSpeed,
		/// RollMaxSpeed] and keeps its sign.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public float RollMaxSpeed { get; set; }

		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public float RollMinSpeed { get; set; }

		/// <summary>
		/// Spin per distance, with 100 length units counted as one metre. For example, 50 units
		/// travelled at 2 turns per metre adds 50·2·0.01 = 1 turn, which is −2π radians about X.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public float RollTurnsPerMeter { get; set; }

		/// <summary>
		/// Given in degrees, converted with DegToRad, and added to each axis rotation in every
		/// update.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public Vector3 RollInitialRotation
		{
			get => rollInitialRotation;
			set => rollInitialRotation = value;
		}

		/// <summary>
		/// Per-axis factor applied to the bank angle before it is added to that axis's rotation.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public Vector3 RollMultiplyRotation
		{
			get => rollMultiplyRotation;
			set => rollMultiplyRotation = value;
		}

		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public Color4 RollDefaultColor { get; set; }

		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public bool ReadRollExtendedColor { get; set; }

		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public int RollExtendedColorTolerance { get; set; }

		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public int RollExtendedColorMaxOffset { get; set; }

		[YuzuMember]
		[TangerineGroup(RollOptionsGroupName)]
		public int RollExtendedColorPickingOffset { get; set; }

		//*** SPLINE OPTIONS
		[YuzuMember]
		[TangerineGroup(SplineOptionsGroupName)]
		public float AccuracyStep { get; set; }

		[YuzuMember]
		[TangerineGroup(SplineOptionsGroupName)]
		public bool DontUpdateSplineInGame { get; set; }

		/// <summary>
		/// The stop points that action indexes refer to, in accurate-length units. When this list
		/// is empty, UpdateRibbonRoll returns immediately and GetActions offers no entries.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(SplineOptionsGroupName)]
		public List<float> OnSplineAccurateLengths { get; set; }

		//*** CAMERA OPTIONS
		[YuzuMember]
		[TangerineGroup(CameraOptionsGroupName)]
		public bool EnabledCameraMovement
		{
			get => enabledCameraMovement;
			set => enabledCameraMovement = value;
		}

		/// <summary>
		/// Maximum distance per unit of delta that the camera moves toward its target once the hold
		/// has passed.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(CameraOptionsGroupName)]
		[TangerineValidRange(0, float.MaxValue)]
		public float CameraSpeed { get; set; }

		/// <summary>
		/// The camera target is the roll position plus Vector2.Down times this value.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(CameraOptionsGroupName)]
		public float CameraOffset
		{
			get => cameraOffset;
			set => cameraOffset = value;
		}

		/// <summary>
		/// Time after each Action trigger before the camera starts following during Animate. A
		/// Place action snaps the camera at once.
		/// </summary>
		[YuzuMember]
		[TangerineGroup(CameraOptionsGroupName)]
		public float CameraHoldingDuration
		{
			get => cameraHoldingDuration;
			set => cameraHoldingDuration = value;
		}

		//*** REFERENCES
		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(5)]
		public NodeReference<Spline> SplineRef
		{
			get => splineRef;
			set => splineRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(5)]
		public NodeReference<Widget> ColorCanvasFrameRef
		{
			get => colorCanvasFrameRef;
			set => colorCanvasFrameRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(4)]
		public NodeReference<Widget> RibbonRollRef
		{
			get => ribbonRollRef;
			set => ribbonRollRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(4)]
		public NodeReference<Node3D> RollXRotationNodeRef
		{
			get => rollXRotationNodeRef;
			set => rollXRotationNodeRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(4)]
		public NodeReference<Node3D> RollYRotationNodeRef
		{
			get => rollYRotationNodeRef;
			set => rollYRotationNodeRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(4)]
		public NodeReference<Node3D> RollZRotationNodeRef
		{
			get => rollZRotationNodeRef;
			set => rollZRotationNodeRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		[TangerineKeyframeColor(4)]
		public NodeReference<Widget> CameraRef
		{
			get => cameraRef;
			set => cameraRef = value;
		}

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		public List<ExtraWidgetReference> ExtraWidgetsRefs { get; set; }

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		public List<MeshColorMultiplierReference> RollColorMultiplierRefs { get; set; }

		[YuzuMember]
		[TangerineGroup(ReferencesGroupName)]
		public List<MeshColorMultiplierReference> ExtendedColorMultiplierRefs { get; set; }

		/// <summary>
		/// These getters resolve the reference on every access, with Parent as the lookup root.
		/// </summary>
		public Spline Spline => SplineRef?.GetNode(Parent);

		public Widget ColorCanvasFrame => ColorCanvasFrameRef?.GetNode(Parent);

		public Widget RibbonRoll => RibbonRollRef?.GetNode(Parent);

		/// <summary>
		/// The rotation nodes are looked up inside the roll widget, not under Parent, so resolving
		/// them requires RibbonRoll to exist.
		/// </summary>
		public Node3D RollXRotationNode => RollXRotationNodeRef?.GetNode(RibbonRoll);

		public Node3D RollYRotationNode => RollYRotationNodeRef?.GetNode(RibbonRoll);

		public Node3D RollZRotationNode => RollZRotationNodeRef?.GetNode(RibbonRoll);

		public Widget Camera => CameraRef?.GetNode(Parent);

		/// <summary>
		/// The polyline-length parameter most recently passed to Spline.CalcPoint.
		/// </summary>
		public float PolylineLengthOffset { get; private set; }

		private NodeReference<Spline> splineRef;
		private NodeReference<Widget> colorCanvasFrameRef;
		private NodeReference<Widget> ribbonRollRef;
		private NodeReference<Node3D> rollXRotationNodeRef;
		private NodeReference<Node3D> rollYRotationNodeRef;
		private NodeReference<Node3D> rollZRotationNodeRef;
		private NodeReference<Widget> cameraRef;
		private Vector3 rollInitialRotation;
		private Vector3 rollMultiplyRotation;
		/// <summary>
		/// A signed speed in accurate-length units per unit of delta. Place resets it to 0.
		/// </summary>
		private float rollSpeed;
		/// <summary>
		/// The accumulated spin. It is only ever added to, so Place keeps the current spin angle.
		/// </summary>
		private float rollTurnsRads;
		private bool enabledCameraMovement;
		private float cameraOffset;
		private float cameraHoldingDuration;
		/// <summary>
		/// Grows by delta every update and is reset to 0 by HandleAction.
		/// </summary>
		private float cameraHoldingTime;

		private RibbonRollAction currentAction;
		private string currentRollAnimation;
		/// <summary>
		/// The roll's current position along the spline in accurate-length units, starting at 0.
		/// </summary>
		private float splineAccurateLengthOffset;
		private bool calculatePathCharacteristics;

		/// <summary>
		/// With the default delta of 0, an Animate action advances nothing, and the camera hold
		/// does not progress.
		/// </summary>
		private void UpdateRibbonRoll(float delta = 0)
		{
			if (Parent == null || OnSplineAccurateLengths.Count == 0) {
				return;
			}

			Spline spline = Spline;
			Widget ribbonRoll = RibbonRoll;

			// Captures ribbonRoll, so each mesh reference resolves inside the roll widget.
			void SetRollColorsFor(List<MeshColorMultiplierReference> meshColorMultiplierRefs, Color4 color)
			{
				if (meshColorMultiplierRefs.Count > 0) {
					foreach (var rcm in meshColorMultiplierRefs) {
						Mesh3D mesh = rcm.MeshRef?.GetNode(ribbonRoll);
						if (mesh != null) {
							float clrMul = rcm.ColorMultiplier;
							mesh.Color = clrMul > 0 ? color.Lighten(clrMul) : color.Darken(-clrMul);
						}
					}
				}
			}

			if (spline == null || ribbonRoll == null) {
				return;
			}

			// An out-of-range Point is ignored, but the roll is still repositioned at its current
			// offset below.
			if (currentAction != null && currentAction.Point >= 0 && currentAction.Point < OnSplineAccurateLengths.Count) {
				var onSplineActionAccurateLength = OnSplineAccurateLengths[currentAction.Point];
				switch (currentAction.Type) {
				case RibbonRollActionType.Place:
					// Teleports to the stop point and zeroes the speed, so a later Animate
					// accelerates from rest, subject to the clamp.
					splineAccurateLengthOffset = onSplineActionAccurateLength;
					rollSpeed = 0;
					break;
				case RibbonRollActionType.Animate:
					{
						// The distance left to the target, whose sign gives the direction of
						// travel.
						var lengthOffset = onSplineActionAccurateLength - splineAccurateLengthOffset;
						var absLengthOffset = Mathf.Abs(lengthOffset);
						var signLengthOffset = Mathf.Sign(lengthOffset);

						rollSpeed += RollAcceleration * delta;
						rollSpeed = Mathf.Abs(rollSpeed).Clamp(RollMinSpeed, RollMaxSpeed) * Mathf.Sign(rollSpeed);

						var frameRange = rollSpeed * delta;
						// The step is capped at the remaining distance so the roll never
						// overshoots. For example, at offset 100 with target 40, speed 200 and
						// delta 0.1, frameRange is 20 and the step is −20, giving 80. At the
						// target the step becomes 0.
						var rangeOffset = (frameRange < absLengthOffset ? frameRange : absLengthOffset) * signLengthOffset;
						splineAccurateLengthOffset += rangeOffset;
						// Spin follows the distance actually travelled, so rolling backward
						// reverses it.
						rollTurnsRads += rangeOffset * RollTurnsPerMeter * 0.01f * -Mathf.TwoPi;
					}
					break;
				}

			}

			Node3D rollXRotationAxisNode = RollXRotationNode;
			Node3D rollYRotationAxisNode = RollYRotationNode;
			Node3D rollZRotationAxisNode = RollZRotationNode;

			// Spline.CalcPoint and CalcDerivative take a polyline length, so the accurate offset
			// is first mapped through the segment table.
			int segmentIndex = GetSegmentIndexByAccurateLengthOffset(splineAccurateLengthOffset);
			PolylineLengthOffset = GetSegmentPolylineLengthOffset(segmentIndex, splineAccurateLengthOffset);

			Vector2 localPos = spline.CalcPoint(PolylineLengthOffset);
			// Converts to the spline's parent space. The roll, the camera and the extra widgets
			// are written in this space, so they are expected to share the spline's parent.
			Vector2 targetPos = spline.CalcLocalToParentTransform().TransformVector(localPos);

			Vector2 deriv = spline.CalcDerivative(PolylineLengthOffset);
			// For a tangent pointing right, (1,0), Atan2 is 0 and bankAngle is −π/2.
			float bankAngle = -Mathf.Atan2(deriv) - Mathf.PiOver2;

			var (colr, colrEx) = GetSegmentColor(segmentIndex, splineAccurateLengthOffset);

			ribbonRoll.Position = targetPos;

			Vector3 initRotationOffset = RollInitialRotation * Mathf.DegToRad;

			// Z is assigned first. Y and X then multiply onto the rotation of any node they share
			// with an earlier axis, so one node can carry several axes. Separate nodes each get a
			// single-axis rotation instead.
			if (rollZRotationAxisNode != null) {
				rollZRotationAxisNode.Rotation =
					Quaternion.CreateFromAxisAngle(Vector3.UnitZ,
												   initRotationOffset.Z + bankAngle * RollMultiplyRotation.Z);
			}

			if (rollYRotationAxisNode != null) {
				if (rollYRotationAxisNode == rollZRotationAxisNode) {
					rollYRotationAxisNode.Rotation *=
						Quaternion.CreateFromAxisAngle(Vector3.UnitY,
													   initRotationOffset.Y + bankAngle * RollMultiplyRotation.Y);
				} else {
					rollYRotationAxisNode.Rotation =
						Quaternion.CreateFromAxisAngle(Vector3.UnitY,
													   initRotationOffset.Y + bankAngle * RollMultiplyRotation.Y);
				}
			}

			// Only the X axis includes the accumulated spin rollTurnsRads.
			if (rollXRotationAxisNode != null) {
				if (rollXRotationAxisNode == rollYRotationAxisNode ||
					rollXRotationAxisNode == rollZRotationAxisNode) {
					rollXRotationAxisNode.Rotation *=
						Quaternion.CreateFromAxisAngle(Vector3.UnitX,
													   initRotationOffset.X + rollTurnsRads +
									bankAngle * RollMultiplyRotation.X);
				} else {
					rollXRotationAxisNode.Rotation =
						Quaternion.CreateFromAxisAngle(Vector3.UnitX,
													   initRotationOffset.X + rollTurnsRads +
									bankAngle * RollMultiplyRotation.X);
				}
			}

			cameraHoldingTime += delta;

			if (EnabledCameraMovement) {
				// While Place is the current action, the camera snaps to the target every frame.
				// Otherwise it waits for the hold to pass, including when no action is set.
				if (currentAction?.Type == RibbonRollActionType.Place ||
					cameraHoldingTime >= cameraHoldingDuration) {
					var cameraNode = Camera;
					if (cameraNode != null) {
						var cameraPointTo = targetPos + Vector2.Down * CameraOffset;
						if (currentAction?.Type == RibbonRollActionType.Place) {
							cameraNode.Position = cameraPointTo;
						} else if (cameraHoldingTime >= cameraHoldingDuration) {
							// Moves at most delta·CameraSpeed, and never more than the remaining
							// distance, so the camera does not overshoot its target.
							var camPointToOffset = cameraPointTo - cameraNode.Position;
							cameraNode.Position += camPointToOffset.Normalized *
								Mathf.Min(delta * CameraSpeed, camPointToOffset.Length);
						}
					}
				}
			}

			if (ExtraWidgetsRefs.Count > 0) {
				// Unlike bankAngle, this is the raw tangent angle converted to degrees for
				// Widget.Rotation.
				var angle = Mathf.Atan2(deriv) * Mathf.RadToDeg;
				foreach (var ewr in ExtraWidgetsRefs) {
					Widget widget = ewr.WidgetRef?.GetNode(Parent);
					if (widget != null) {
						widget.Position = targetPos;
						if (ewr.AlongPathOrientation) {
							widget.Rotation = angle;
						}
					}
				}
			}

			// The roll color and the extended color are interpolated between neighbouring table
			// rows by GetSegmentColor.
			SetRollColorsFor(RollColorMultiplierRefs, colr);
			SetRollColorsFor(ExtendedColorMultiplierRefs, colrEx);
		}

		/// <summary>
		/// Returns the first index whose AccurateLength is at or past the offset, the last index
		/// when none is, or −1 for an empty table. For lengths [0, 10, 25]: offset 12 gives 2,
		/// offset 0 gives 0, and offset 30 gives 2. The pre-increment in the condition leaves the
		/// loop body empty.
		/// </summary>
		protected internal int GetSegmentIndexByAccurateLengthOffset(float accurateLengthOffset)
		{
			int segmentIndex = -1;
			if (SplineSegments.Count == 0) {
				return segmentIndex;
			}

			while (SplineSegments[++segmentIndex].AccurateLength < accurateLengthOffset &&
				segmentIndex < SplineSegments.Count - 1)
			{
			}

			return segmentIndex;
		}

		/// <summary>
		/// Interpolates linearly from the previous row to this one, with t clamped to [0,1]. For
		/// example, with prev (10, 8), this row (25, 20) and offset 12: t = 2/15 and the result is
		/// 8 + 12·2/15 = 9.6. Index 0 returns its own polyline length.
		/// </summary>
		protected internal float GetSegmentPolylineLengthOffset(int segmentIndex, float accurateLengthOffset)
		{
			if (segmentIndex < 0 || SplineSegments.Count == 0) {
				return 0;
			}

			var segment = SplineSegments[segmentIndex];
			float polylineLength;
			if (segmentIndex > 0) {
				var prevSegment = SplineSegments[segmentIndex - 1];
				var lenDiff = segment.AccurateLength - prevSegment.AccurateLength;
				// Rows with nearly equal accurate lengths would make the division blow up, so the
				// previous row's value is used instead.
				if (Math.Abs(lenDiff) < 1.0E-06f) {
					polylineLength = prevSegment.PolylineLength;
				} else {
					float t = Mathf.Clamp((accurateLengthOffset - prevSegment.AccurateLength) / lenDiff, 0.0f, 1.0f);
					polylineLength = prevSegment.PolylineLength + (segment.PolylineLength - prevSegment.PolylineLength) * t;
				}
			} else {
				polylineLength = segment.PolylineLength;
			}

			return polylineLength;
		}

		/// <summary>
		/// Uses the same neighbouring-row scheme as GetSegmentPolylineLengthOffset, returning a
		/// (base, extended) pair of colors. An empty table or a negative index yields white for
		/// both colors.
		/// </summary>
		protected internal (Color4, Color4) GetSegmentColor(int segmentIndex, float accurateLengthOffset)
		{
			if (segmentIndex < 0 || SplineSegments.Count == 0) {
				return (Color4.White, Color4.White);
			}

			var segment = SplineSegments[segmentIndex];
			Color4 col1, col2;
			if (segmentIndex > 0) {
				var prevSegment = SplineSegments[segmentIndex - 1];
				var lenDiff = segment.AccurateLength - prevSegment.AccurateLength;
				if (Math.Abs(lenDiff) < 1.0E-06f) {
					col1 = prevSegment.Color;
					col2 = prevSegment.ExtendedColor;
				} else {
					float t = (accurateLengthOffset - prevSegment.AccurateLength) / lenDiff;
					col1 = Color4.Lerp(t, prevSegment.Color, segment.Color);
					col2 = Color4.Lerp(t, prevSegment.ExtendedColor, segment.ExtendedColor);
				}
			} else {
				col1 = segment.Color;
				col2 = segment.ExtendedColor;
			}

			return (col1, col2);
		}

		/// <summary>
		/// Runs the base update before moving the roll by the same delta.
		/// </summary>
		public override void Update(float delta)
		{
			base.Update(delta);
			UpdateRibbonRoll(delta);
		}

		/// <summary>
		/// HandleRollAnimation reads the RollAnimation property rather than value. Other triggers
		/// go to the base class.
		/// </summary>
		public override void OnTrigger(string property, object value, double animationTimeCorrection = 0)
		{
			if (property == nameof(Action)) {
				HandleAction((string) value);
			} else if (property == nameof(RollAnimation)) {
				HandleRollAnimation();
			} else {
				base.OnTrigger(property, value, animationTimeCorrection);
			}
		}

		/// <summary>
		/// Replaces any running action, and resets the hold so the camera waits again for an
		/// Animate.
		/// </summary>
		private void HandleAction(string action)
		{
			currentAction = RibbonRollAction.GetActionByKey(action);
			cameraHoldingTime = 0;
		}

		/// <summary>
		/// The previous animation is found by Id on the current Parent. currentRollAnimation is
		/// updated even when TryRun finds nothing to run.
		/// </summary>
		private void HandleRollAnimation()
		{
			if (currentRollAnimation != null &&
				Parent != null &&
				Parent.Animations.TryFind(currentRollAnimation, out var animation)) {
				animation.IsRunning = false;
			}

			currentRollAnimation = RollAnimation;
			Parent?.Animations.TryRun(RollAnimation, null, 0);
		}

		/// <summary>
		/// Supplies the Action dropdown with two entries per stop point. The entries are keys from
		/// GetActionKey, so a chosen value parses back through GetActionByKey.
		/// </summary>
		public List<(string, object)> GetActions()
		{
			var actions = new List<(string, object)>();

			for (int i = 0; i < OnSplineAccurateLengths.Count; i++) {
				actions.Add((string.Format("Animate to point {0}", i),
					RibbonRollAction.GetActionKey(RibbonRollActionType.Animate, i)));
				actions.Add((string.Format("Place to point {0}", i),
					RibbonRollAction.GetActionKey(RibbonRollActionType.Place, i)));
			}

			return actions;
		}

		/// <summary>
		/// Supplies the RollAnimation dropdown with Parent's non-legacy animations that have a
		/// non-empty Id. The list is empty when the node has no parent.
		/// </summary>
		public List<(string, object)> GetRollAnimations()
		{
			var items = new List<(string, object)>();
			if (Parent == null) return items;
			foreach (var animation in Parent.Animations) {
				if (!animation.IsLegacy && !string.IsNullOrEmpty(animation.Id)) {
					items.Add((animation.Id, animation.Id));
				}
			}
			return items;
		}

		/// <summary>
		/// Overridden with an empty body, so the node adds nothing to the render chain itself.
		/// </summary>
		public override void AddToRenderChain(RenderChain chain)
		{
		}

		/// <summary>
		/// Gives the copy its own NodeReference objects for the spline, the roll and the three
		/// rotation references.
		/// </summary>
		protected override Node CloneInternal()
		{
			RibbonRollSplineGear clone = (RibbonRollSplineGear)base.CloneInternal();
			clone.SplineRef = clone.SplineRef?.Clone();
			clone.RibbonRollRef = clone.RibbonRollRef?.Clone();
			clone.RollXRotationNodeRef = clone.RollXRotationNodeRef?.Clone();
			clone.RollYRotationNodeRef = clone.RollYRotationNodeRef?.Clone();
			clone.RollZRotationNodeRef = clone.RollZRotationNodeRef?.Clone();
			return clone;
		}
	}
}
