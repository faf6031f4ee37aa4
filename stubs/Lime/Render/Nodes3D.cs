// Stand-in for the Lime engine: 3D nodes (transforms and cameras are real maths, drawing is a no-op).
using System;
using System.Collections.Generic;
using Yuzu;

namespace Lime
{
	public struct Plane
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 normal, float d)
		{
			Normal = normal;
			D = d;
		}
	}

	public struct Ray
	{
		public Vector3 Position;
		public Vector3 Direction;

		public Ray(Vector3 position, Vector3 direction)
		{
			Position = position;
			Direction = direction;
		}

		public float? Intersects(Plane plane)
		{
			var den = Vector3.DotProduct(Direction, plane.Normal);
			if (Math.Abs(den) < 1e-6f) {
				return null;
			}
			var t = -(plane.D + Vector3.DotProduct(plane.Normal, Position)) / den;
			if (t < 0) {
				return null;
			}
			return t;
		}
	}

	public class Node3D : Node
	{
		[YuzuMember]
		public Vector3 Position { get; set; }

		[YuzuMember]
		public Quaternion Rotation { get; set; } = Quaternion.Identity;

		[YuzuMember]
		public Vector3 Scale { get; set; } = Vector3.One;

		[YuzuMember]
		public bool Visible { get; set; } = true;

		[YuzuMember]
		public Color4 Color { get; set; } = Color4.White;

		[YuzuMember]
		public bool Opaque { get; set; }

		public Node3D()
		{
			Presenter = DefaultPresenter.Instance;
		}

		public override void AddToRenderChain(RenderChain chain)
		{
			if (GloballyVisible) {
				base.AddToRenderChain(chain);
			}
		}

		public Matrix44 LocalTransform
		{
			get => Matrix44.CreateScale(Scale) * Matrix44.CreateRotation(Rotation) * Matrix44.CreateTranslation(Position);
			set {
				value.Decompose(out var scale, out var rotation, out var translation);
				Scale = scale;
				Rotation = rotation;
				Position = translation;
			}
		}

		public Matrix44 GlobalTransform
		{
			get {
				var local = LocalTransform;
				return Parent is Node3D parent ? local * parent.GlobalTransform : local;
			}
		}

		public Matrix44 GlobalTransformInverse => GlobalTransform.CalcInverted();

		public bool GloballyVisible
		{
			get {
				if (!Visible) {
					return false;
				}
				switch (Parent) {
					case Node3D parent3D: return parent3D.GloballyVisible;
					case Widget widget: return widget.GloballyVisible;
					default: return true;
				}
			}
		}

		public Color4 GlobalColor
		{
			get {
				switch (Parent) {
					case Node3D parent3D: return Color * parent3D.GlobalColor;
					case Widget widget: return Color * widget.GlobalColor;
					default: return Color;
				}
			}
		}

		public Viewport3D Viewport
		{
			get {
				for (var p = Parent; p != null; p = p.Parent) {
					if (p is Viewport3D v) {
						return v;
					}
				}
				return null;
			}
		}

		public void SetGlobalTransform(Matrix44 transform)
		{
			LocalTransform = Parent is Node3D parent ? transform * parent.GlobalTransform.CalcInverted() : transform;
		}

		public void SetGlobalTransformInverse(Matrix44 transform)
		{
			SetGlobalTransform(transform.CalcInverted());
		}
	}

	public enum CameraProjectionMode
	{
		Perspective,
		Orthographic,
	}

	public class Camera3D : Node3D
	{
		[YuzuMember]
		public CameraProjectionMode ProjectionMode { get; set; }

		[YuzuMember]
		public float FieldOfView { get; set; } = (float)(Math.PI / 3);

		[YuzuMember]
		public float AspectRatio { get; set; } = 1;

		[YuzuMember]
		public float NearClipPlane { get; set; } = 1;

		[YuzuMember]
		public float FarClipPlane { get; set; } = 1000;

		[YuzuMember]
		public float OrthographicSize { get; set; } = 10;

		public Matrix44 View => GlobalTransform.CalcInverted();

		public Matrix44 Projection
		{
			get {
				if (ProjectionMode == CameraProjectionMode.Orthographic) {
					return Matrix44.CreateOrthographic(OrthographicSize * AspectRatio, OrthographicSize, NearClipPlane, FarClipPlane);
				}
				return Matrix44.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearClipPlane, FarClipPlane);
			}
		}

		public Matrix44 ViewProjection => View * Projection;
	}

	public class Submesh3D
	{
		[YuzuMember]
		public IMaterial Material { get; set; }

		public Submesh3D Clone()
		{
			return new Submesh3D { Material = Material?.Clone() };
		}
	}

	public class Mesh3D : Node3D
	{
		[YuzuMember]
		public CullMode CullMode { get; set; } = CullMode.Back;

		// A mesh that no scene filled holds one blank submesh with a common material, as art placeholders do.
		[YuzuMember]
		public List<Submesh3D> Submeshes { get; private set; } = new List<Submesh3D> {
			new Submesh3D { Material = new CommonMaterial() }
		};

		protected override Node CloneInternal()
		{
			var clone = (Mesh3D)base.CloneInternal();
			clone.Submeshes = new List<Submesh3D>();
			foreach (var s in Submeshes) {
				clone.Submeshes.Add(s.Clone());
			}
			return clone;
		}
	}

	public class Model3D : Node3D
	{
		public Animation FirstAnimation => Animations.Count > 0 ? Animations[0] : DefaultAnimation;
	}

	public class Viewport3D : Widget
	{
		[YuzuMember]
		public NodeReference<Camera3D> CameraRef { get; set; }

		public Camera3D Camera
		{
			get {
				var camera = CameraRef?.GetNode(this);
				if (camera != null && Height > 0) {
					camera.AspectRatio = Width / Height;
				}
				return camera;
			}
		}

		public Viewport3D()
		{
			Presenter = DefaultPresenter.Instance;
		}

		// Viewport space is the widget's local space: X, Y in [0, Size], Z the depth in [0, 1].
		public Vector3 WorldToViewportPoint(Vector3 point)
		{
			var camera = Camera;
			if (camera == null) {
				return Vector3.Zero;
			}
			var ndc = camera.ViewProjection.TransformVector(point);
			return new Vector3((ndc.X + 1) / 2 * Width, (1 - ndc.Y) / 2 * Height, ndc.Z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 point)
		{
			var camera = Camera;
			if (camera == null || Width <= 0 || Height <= 0) {
				return Vector3.Zero;
			}
			var ndc = new Vector3(point.X / Width * 2 - 1, 1 - point.Y / Height * 2, point.Z);
			return camera.ViewProjection.CalcInverted().TransformVector(ndc);
		}

		public Vector2 WorldToScreenPoint(Vector3 point)
		{
			var p = WorldToViewportPoint(point);
			return LocalToWorldTransform.TransformVector(new Vector2(p.X, p.Y));
		}

		public Ray ScreenPointToRay(Vector2 screenPoint)
		{
			var local = LocalToWorldTransform.CalcInversed().TransformVector(screenPoint);
			var near = ViewportToWorldPoint(new Vector3(local, 0));
			var far = ViewportToWorldPoint(new Vector3(local, 1));
			return new Ray(near, (far - near).Normalized);
		}

		// The 3D children are drawn inside the viewport's own render object, not in the outer chain.
		public override void AddToRenderChain(RenderChain chain)
		{
			if (GloballyVisible && ClipRegionTest(chain.ClipRegion)) {
				AddSelfToRenderChain(chain, Layer);
			}
		}

		protected internal override RenderObject GetRenderObject()
		{
			var ro = RenderObjectPool<ViewportRenderObject>.Acquire();
			var chain = new RenderChain();
			foreach (var node in Nodes) {
				node.RenderChainBuilder?.AddToRenderChain(chain);
			}
			chain.GetRenderObjects(ro.Objects);
			return ro;
		}

		private class ViewportRenderObject : RenderObject
		{
			public readonly RenderObjectList Objects = new RenderObjectList();

			public override void Render()
			{
				Objects.Render();
			}

			protected override void OnRelease()
			{
				Objects.Clear();
			}
		}
	}

	public class WidgetAdapter3D : Node3D
	{
		/// <summary>
		/// Returns null in this stub, so nothing is drawn for this node, whereas Lime's adapter
		/// draws a 2D widget inside the 3D scene.
		/// </summary>
		protected internal override RenderObject GetRenderObject()
		{
			return null;
		}
	}
}
