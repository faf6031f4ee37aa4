/*
 * Draws a blurred, shadow-like image of a 3D scene onto a plane. The node installs its own render
 * chain builder on its Viewport3D. When a scene render is due, that builder queues a presenter
 * that renders the viewport from an orthographic camera. This camera looks at the plane from a
 * direction rotated by the light angle, and the result is stored on the node. The node's render
 * object draws that result into a small square render texture. It then draws the texture as a
 * sprite on the plane, through a blur material whose kernel and texture size come from the quality
 * setting. Update raises the render flag at the chosen rate, and the builder clears it once a
 * scene render is queued.
 */
using System;
using System.Collections.Generic;
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterNode]
	[TangerineVisualHintGroup("/All/Nodes/3D", null)]
	public class FakeShadows : WidgetAdapter3D
	{
		/// <summary>
		/// Holds one frame's drawing data; ViewportRenderObject is set only on frames with a fresh
		/// scene render, and other frames redraw the texture left from before.
		/// </summary>
		protected internal class RenderObject : RenderObject3D
		{
			public RenderTexture RenderTexture;
			public Lime.RenderObject ViewportRenderObject;
			public Matrix32 LocalToWorldTransform;
			public Vector2 FrameSize;
			public Matrix44 World;
			public Matrix32 ShadowTransform;
			public FakeShadowsMaterial Material;
			public float BlurRadius;
			public FakeShadowsShaderId ShaderId;
			public bool RequireCutBlack;
			public Color4 Color;
			public Vector2 ImageSize;
			public Action OnRenderingToTexture;

			public override void Render()
			{
				if (ViewportRenderObject != null) {
					// Every state changed below is pushed, so the main pass's state is back in
					// place after drawing into the texture.
					Renderer.PushState(RenderState.Viewport | RenderState.World | RenderState.View | RenderState.Projection | RenderState.DepthState | RenderState.ScissorState | RenderState.StencilState | RenderState.CullMode | RenderState.Transform1 | RenderState.Transform2);
					Renderer.ScissorState = ScissorState.ScissorDisabled;
					Renderer.StencilState = StencilState.Default;

					var viewMatrix = Matrix44.Identity;
					Renderer.View = viewMatrix;
					Renderer.World = viewMatrix;
					Renderer.SetOrthogonalProjection(Vector2.Zero, FrameSize);

					Renderer.DepthState = DepthState.DepthDisabled;
					Renderer.CullMode = CullMode.None;

				 	// The inverse of the viewport's local-to-world transform maps the scene's
				 	// world-space output back to viewport-local coordinates, matching the
				 	// orthographic projection over FrameSize.
				 	Renderer.Transform2 = LocalToWorldTransform.CalcInversed();
					Renderer.Transform1 = Matrix32.Identity;

					RenderTexture.SetAsRenderTarget();
					try {
						Renderer.Viewport = new Viewport(0, 0, RenderTexture.ImageSize.Width, RenderTexture.ImageSize.Height);
						Renderer.Clear(Color4.Zero);
						ViewportRenderObject.Render();
					} finally {
						RenderTexture.RestoreRenderTarget();
						Renderer.PopState();
						OnRenderingToTexture?.Invoke();
					}
				}

				Renderer.PushState(RenderState.World | RenderState.CullMode | RenderState.Transform1);
				Renderer.World = World;
				Renderer.CullMode = CullMode.None;
				Renderer.Transform1 = ShadowTransform;
				Material.Radius = BlurRadius;
				Material.FakeShadowsShaderId = ShaderId;
				Material.RequireCutBlack = RequireCutBlack;
				// One texel in UV units, e.g. 1/64 for the Low texture; the blur shader offsets
				// its samples by this step.
				Material.Step = new Vector2(1.0f / RenderTexture.ImageSize.Width, 1.0f / RenderTexture.ImageSize.Height);
				Renderer.DrawSprite(RenderTexture, null, Material, Color, Vector2.Zero, ImageSize, Vector2.Zero, Vector2.One, Vector2.Zero, Vector2.Zero);
				// Flushing draws the batched sprite while World, CullMode and Transform1 still
				// hold these values, before PopState restores them.
				Renderer.Flush();
				Renderer.PopState();
			}

			protected override void OnRelease()
			{
				RenderTexture = null;
				// The viewport render object is owned here once GetRenderObject hands it over, so
				// it is released here.
				ViewportRenderObject?.Release();
				ViewportRenderObject = null;
				Material = null;
				OnRenderingToTexture = null;
			}
		}

		/// <summary>
		/// Always adds the viewport itself. When a scene render is due and the shadow's screen
		/// bounds overlap the clip region, it adds the viewport a second time with the shadow
		/// presenter.
		/// </summary>
		private class FakeShadowsViewportRenderChainBuilder : IRenderChainBuilder
		{
			private readonly Viewport3D viewport3D;
			private readonly FakeShadows fakeShadows;
			private readonly FakeShadowsViewportPresenter presenter;

			/// <summary>
			/// A builder without an owner, such as a clone, only adds the viewport.
			/// </summary>
			private bool IsZombie => fakeShadows == null;

			public FakeShadowsViewportRenderChainBuilder(Viewport3D viewport3D, FakeShadows fakeShadows)
			{
				this.viewport3D = viewport3D;
				this.fakeShadows = fakeShadows;
				if (fakeShadows != null) {
					presenter = new FakeShadowsViewportPresenter(fakeShadows);
				}
			}

			public void AddToRenderChain(RenderChain chain)
			{
				viewport3D.AddToRenderChain(chain);

				if (IsZombie || !fakeShadows.RequiredToRenderScene || !fakeShadows.GloballyVisible || !viewport3D.ClipRegionTest(chain.ClipRegion)) {
					return;
				}

				fakeShadows.CalcImageTransform(viewport3D, out var transform, out var size);

				var v1 = new Vector2(0, 0);
				var v2 = new Vector2(1, 0) * size;
				var v3 = new Vector2(1, 1) * size;
				var v4 = new Vector2(0, 1) * size;

				// Applies the image transform, then the Y flip, then the node's global transform,
				// matching how the render object places the sprite, so the projected corners fall
				// where the shadow is drawn.
				var m = transform * Matrix44.CreateScale(new Vector3(1, -1, 1)) * fakeShadows.GlobalTransform;
				var q = new Quadrangle {
					V1 = viewport3D.WorldToScreenPoint(m.TransformVector(v1)),
					V2 = viewport3D.WorldToScreenPoint(m.TransformVector(v2)),
					V3 = viewport3D.WorldToScreenPoint(m.TransformVector(v3)),
					V4 = viewport3D.WorldToScreenPoint(m.TransformVector(v4)),
				};
				// Starts from an inverted rectangle so the first IncludingPoint sets both corners;
				// the result bounds the four projected corners.
				var r = new Rectangle(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue).IncludingPoint(q.V1).IncludingPoint(q.V2).IncludingPoint(q.V3).IncludingPoint(q.V4);
				var b = r.BX >= chain.ClipRegion.AX && r.BY >= chain.ClipRegion.AY && r.AX <= chain.ClipRegion.BX && r.AY <= chain.ClipRegion.BY;
				if (b) {
					// The entry goes on the viewport's layer, and the chain's current layer is
					// then restored for later nodes.
					int lastLayer = chain.CurrentLayer;
					chain.CurrentLayer = viewport3D.Layer;
					chain.Add(viewport3D, presenter);
					chain.CurrentLayer = lastLayer;
					// Clearing the flag limits scene renders to the rate Update sets.
					fakeShadows.RequiredToRenderScene = false;
				}
			}

			public IRenderChainBuilder Clone(Node newOwner)
			{
				// Cloned builders have no FakeShadows, so they only add the viewport.
				return new FakeShadowsViewportRenderChainBuilder((Viewport3D)newOwner, null);
			}
		}

		/// <summary>
		/// Renders the viewport through the shadow camera and stores the result on the FakeShadows
		/// node; its chain entry draws nothing itself.
		/// </summary>
		private class FakeShadowsViewportPresenter : IPresenter
		{
			private readonly FakeShadows fakeShadows;

			private bool IsZombie => fakeShadows == null;

			public FakeShadowsViewportPresenter(FakeShadows fakeShadows)
			{
				this.fakeShadows = fakeShadows;
			}

			public Lime.RenderObject GetRenderObject(Node node)
			{
				if (IsZombie) {
					return null;
				}

				// A render object from an earlier pass that was never consumed is released before
				// it is replaced.
				fakeShadows.viewportRenderObject?.Release();
				fakeShadows.viewportRenderObject = null;

				var viewport = (Viewport3D)node;
				var originalCamera = viewport?.Camera;
				if (originalCamera == null) {
					return null;
				}

				// Saves the viewport's own camera so the finally block can restore it.
				fakeShadows.data.CameraRef = viewport.CameraRef;

				// The shadow camera is created once and added under the viewport, so the reference
				// by its id can resolve it.
				if (fakeShadows.data.FakeShadowsCamera == null) {
					fakeShadows.data.FakeShadowsCamera = new Camera3D {
						Id = "FakeShadowsCamera",
						ProjectionMode = CameraProjectionMode.Orthographic,
					};
					fakeShadows.data.FakeShadowsCameraRef = new NodeReference<Camera3D>("FakeShadowsCamera");
					viewport.Nodes.Add(fakeShadows.data.FakeShadowsCamera);
				}

				var backupHeight = viewport.Height;
				try {
					viewport.CameraRef = fakeShadows.data.FakeShadowsCameraRef;
					fakeShadows.data.FakeShadowsCamera.NearClipPlane = fakeShadows.CameraNearClipPlane;
					fakeShadows.data.FakeShadowsCamera.FarClipPlane = fakeShadows.CameraFarClipPlane;

					// Shrinks as the light tilts: 0 rad gives 1, and the 55° limit (about 0.96
					// rad) gives (1.571 - 0.960) / 1.571 ≈ 0.39.
					var scale = (MathHelper.PiOver2 - Mathf.Abs(fakeShadows.lightRad)) / MathHelper.PiOver2;

					// Height and orthographic size shrink by the same factor; CalcImageTransform
					// widens the image by its reciprocal.
					viewport.Height *= scale;
					fakeShadows.data.FakeShadowsCamera.OrthographicSize = fakeShadows.PlaneSize * scale;

					var t = fakeShadows.GlobalTransform;
					var targetPosition = t.Translation;
					// The light sits CameraOffsetDistance behind the plane, rotated about the
					// plane's up axis by the light angle, and looks at the plane's origin.
					var lightPos = targetPosition + t.Backward * fakeShadows.CameraOffsetDistance * Quaternion.CreateFromAxisAngle(t.Up, fakeShadows.lightRad);
					var lightLookAt = Matrix44.CreateLookAt(lightPos, targetPosition, t.Up);
					fakeShadows.data.FakeShadowsCamera.SetGlobalTransformInverse(lightLookAt);

					// Built while the shadow camera and reduced height are active; the finally
					// block then puts both back, so the viewport's normal pass is unaffected.
					fakeShadows.viewportRenderObject = DefaultPresenter.Instance.GetRenderObject(viewport);

				} finally {
					viewport.CameraRef = fakeShadows.data.CameraRef;
					viewport.Height = backupHeight;
				}

				// Returns null so nothing is drawn at this chain position; the node's
				// GetRenderObject picks up the stored object.
				return null;
			}

			public bool PartialHitTest(Node node, ref HitTestArgs args)
			{
				return false;
			}

			public IPresenter Clone()
			{
				return new FakeShadowsViewportPresenter(null);
			}
		}

		private class ViewportData
		{
			public NodeReference<Camera3D> CameraRef;
			public Camera3D FakeShadowsCamera;
			public NodeReference<Camera3D> FakeShadowsCameraRef;
		}

		public enum QualityOptionId
		{
			Low,
			Medium,
			High
		}

		private struct QualityOption
		{
			public float BlurRadius;
			public int TextureSize;
			public FakeShadowsShaderId ShaderId;
		}

		/// <summary>
		/// Degrees. Clamping keeps the divisor pi/2 - |lightRad| well above zero.
		/// </summary>
		private const float MinimumLightAngle = -55;
		private const float MaximumLightAngle = 55;

		private ViewportData data = new ViewportData();
		private FakeShadowsMaterial material = new FakeShadowsMaterial();
		private Lime.RenderObject viewportRenderObject;
		private int sceneRenderFPS = 20;
		private RenderTexture renderTexture;
		/// <summary>
		/// Per quality: the edge of the square render texture in pixels, the blur radius and the
		/// blur kernel.
		/// </summary>
		private static readonly Dictionary<QualityOptionId, QualityOption> qualitySettings =
			new Dictionary<QualityOptionId, QualityOption> {
				{
					QualityOptionId.Low, new QualityOption {
						TextureSize = 64,
						BlurRadius = 1f,
						ShaderId = FakeShadowsShaderId.GaussTwoDimensionalWith3Samples
					}
				},
				{
					QualityOptionId.Medium, new QualityOption {
						TextureSize = 96,
						BlurRadius = 2f,
						ShaderId = FakeShadowsShaderId.GaussTwoDimensionalWith5Samples
					}
				},
				{
					QualityOptionId.High, new QualityOption {
						TextureSize = 128,
						BlurRadius = 2f,
						ShaderId = FakeShadowsShaderId.GaussTwoDimensionalWith5Samples
					}
				}
			};
		/// <summary>
		/// Radians; LightAngle converts to and from degrees.
		/// </summary>
		private float lightRad;
		private float timeSinceLastSceneRender;
		/// <summary>
		/// Becomes true after the texture has been drawn into once; until then GetRenderObject
		/// returns null unless a scene render is waiting.
		/// </summary>
		private bool wasRendered;

		[YuzuMember]
		public float LightAngle
		{
			get => lightRad * Mathf.RadToDeg;
			set
			{
				value = Mathf.Clamp(value, MinimumLightAngle, MaximumLightAngle);
				lightRad = value * Mathf.DegToRad;
			}
		}

		[YuzuMember]
		public float PlaneSize { get; set; } = 20;

		[YuzuMember]
		public float CameraOffsetDistance { get; set; } = 100;

		[YuzuMember]
		public float CameraNearClipPlane { get; set; } = 0.01f;

		[YuzuMember]
		public float CameraFarClipPlane { get; set; } = 100.1f;

		[YuzuMember]
		public QualityOptionId Quality { get; set; }

		[YuzuMember]
		public int SceneRenderFPS
		{
			get => sceneRenderFPS;
			set
			{
				// Negative values become 0, which Update treats as rendering the scene every
				// frame.
				value = Mathf.Clamp(value, 0, int.MaxValue);

				if (sceneRenderFPS != value) {
					sceneRenderFPS = value;
					RequiredToRenderScene = true;
				}
			}
		}

		[YuzuMember]
		public bool RequireCutBlack { get; set; }

		/// <summary>
		/// Set by Update or a rate change, and cleared by the chain builder once a scene render is
		/// queued.
		/// </summary>
		private bool RequiredToRenderScene { get; set; } = true;

		public FakeShadows()
		{
			Opaque = true;
		}

		public override void Update(float delta)
		{
			base.Update(delta);

			timeSinceLastSceneRender += delta;
			// At 20 fps the target is 0.05 s, so 0.07 s of accumulated time triggers a render and
			// keeps 0.02 s. At 0 fps the division gives infinity, which is never used.
			var targetFrameTime = 1.0f / sceneRenderFPS;

			if (SceneRenderFPS == 0) {
				RequiredToRenderScene = true;
				timeSinceLastSceneRender = 0;
			} else if (timeSinceLastSceneRender >= targetFrameTime) {
				RequiredToRenderScene = true;
				timeSinceLastSceneRender %= targetFrameTime;
			}

			if (Viewport != null) {
				// The builder is installed once; an existing builder of this type is kept.
				if (!(Viewport.RenderChainBuilder is FakeShadowsViewportRenderChainBuilder)) {
					Viewport.RenderChainBuilder = new FakeShadowsViewportRenderChainBuilder(Viewport, this);
				}
			}
		}

		protected override Node CloneInternal()
		{
			var c = (FakeShadows)base.CloneInternal();
			// The clone gets its own material, camera data and texture, and does not render the
			// scene until its Update flags it.
			c.material = new FakeShadowsMaterial();
			c.data = new ViewportData();
			c.viewportRenderObject = null;
			c.renderTexture = null;
			c.wasRendered = false;
			c.RequiredToRenderScene = false;
			return c;
		}

		protected override Lime.RenderObject GetRenderObject()
		{
			// Nothing is drawn until a fresh scene render is waiting or the texture has been
			// filled once.
			if (Viewport?.Camera == null || Viewport.Width <= 0 || Viewport.Height <= 0 || (viewportRenderObject == null && !wasRendered)) {
				return null;
			}

			var quality = qualitySettings[Quality];

			// The texture is rebuilt when the quality's size changes, e.g. Medium to High goes
			// from 96 to 128 pixels.
			if (renderTexture == null || renderTexture.ImageSize.Width != quality.TextureSize || renderTexture.ImageSize.Height != quality.TextureSize) {
				 renderTexture = new RenderTexture(quality.TextureSize, quality.TextureSize, Format.R8G8B8A8_UNorm);
			}

			var ro = RenderObjectPool<RenderObject>.Acquire();
			ro.World = Matrix44.CreateScale(new Vector3(1, -1, 1)) * GlobalTransform;
			ro.Opaque = Opaque;
			ro.DistanceToCamera = CalcDistanceToCamera(Viewport.Camera);
			ro.RenderTexture = renderTexture;
			if (viewportRenderObject != null) {
				ro.ViewportRenderObject = viewportRenderObject;
				ro.LocalToWorldTransform = Viewport.LocalToWorldTransform;
				ro.FrameSize = Viewport.Size;
				// Ownership passes to the render object, which releases it; clearing the field
				// keeps the presenter from releasing it a second time.
				viewportRenderObject = null;

				if (!wasRendered) {
					// Only the first filling needs the callback.
					ro.OnRenderingToTexture = () => wasRendered = true;
				}
			}
			ro.Material = material;
			ro.BlurRadius = quality.BlurRadius;
			ro.ShaderId = quality.ShaderId;
			ro.RequireCutBlack = RequireCutBlack;
			ro.Color = Color;
			CalcImageTransform(Viewport, out ro.ShadowTransform, out ro.ImageSize);

			return ro;
		}

		private float CalcDistanceToCamera(Camera3D camera)
		{
			var offset = GlobalTransform.TransformVector(Vector3.Zero);
			// The node's world origin in view space; its Z serves as the sort distance.
			var viewZ = camera.View.TransformVector(offset).Z;
			return viewZ;
		}

		private void CalcImageTransform(Viewport3D viewport3D, out Matrix32 transform, out Vector2 size)
		{
			// Keeps the viewport's aspect with the longer side equal to PlaneSize: 1920x1080 with
			// PlaneSize 20 gives 20 x 11.25, before the width is multiplied by angleCompensate (1
			// at angle 0).
			var scale = Mathf.Max(viewport3D.Width, viewport3D.Height);
			var angleCompensate = MathHelper.PiOver2 / (MathHelper.PiOver2 - Mathf.Abs(lightRad));
			// Equals -0.07 * sin(lightRad / 2), so at the 55° limit the image shifts by about 3.2%
			// of its width.
			var horTranslateCompensate = Mathf.Sin(lightRad / Mathf.Pi * MathHelper.PiOver2) * -0.07f;
			size = new Vector2(viewport3D.Width / scale * angleCompensate, viewport3D.Height / scale) * PlaneSize;
			transform = Matrix32.Identity;
			transform.UX = transform.VY = 1;
			transform.UY = transform.VX = 0;
			// Centres the image on the node origin, with the horizontal shift applied.
			transform.TX = -size.X * (0.5f - horTranslateCompensate);
			transform.TY = -size.Y * 0.5f;
		}
	}
}
