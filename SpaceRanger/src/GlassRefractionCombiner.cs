/*
 * Scene node that draws the first of the two siblings right after it, with its texture lookup
 * shifted by the second one's texture to look like refraction through glass. While it is enabled
 * and both siblings are image combiner args, it stops them from rendering on their own and adds
 * itself to the render chain instead. GetRenderObject copies both textures, transforms and colours
 * into a pooled render object. That object's Render builds one quad over the first arg and draws
 * it with a GlassRefractionMaterial cached per blending mode.
 */
using System;
using System.Runtime.InteropServices;
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterNode]
	[TangerineVisualHintGroup("/All/Nodes/Images")]
	public class GlassRefractionCombiner : Node
	{
		[YuzuMember]
		[TangerineKeyframeColor(9)]
		public bool Enabled { get; set; } = true;

		[YuzuMember]
		[TangerineKeyframeColor(10)]
		public Blending Blending { get; set; } = Blending.Inherited;

		[YuzuMember]
		public float RefractionStrength { get; set; } = 1f;

		private GlassRefractionMaterial material;
		private Blending blending;


		public GlassRefractionCombiner()
		{
			Presenter = DefaultPresenter.Instance;
		}

		public bool GetArgs(out IImageCombinerArg arg1, out IImageCombinerArg arg2)
		{
			if (Parent != null)
			{
				var index = Parent.Nodes.IndexOf(this);
				// Needs two nodes after this one: with 5 children and this node at index 2, the
				// args are at 3 and 4; at index 3 the check fails and both outs are null.
				if (index < Parent.Nodes.Count - 2)
				{
					arg1 = Parent.Nodes[index + 1] as IImageCombinerArg;
					arg2 = Parent.Nodes[index + 2] as IImageCombinerArg;
					if (arg1 != null && arg2 != null) {
						return true;
					}
				}
			}
			arg1 = arg2 = null;
			return false;
		}

		public override void AddToRenderChain(RenderChain chain)
		{
			if (GetTangerineFlag(TangerineFlags.Hidden) || !Enabled) {
				return;
			}
			if (GetArgs(out var arg1, out var arg2))
			{
				// The args are skipped before the clip test, so they stay hidden even when the
				// combiner itself is culled.
				arg1.SkipRender();
				arg2.SkipRender();
				if (arg1 is Widget widget1 && !widget1.ClipRegionTest(chain.ClipRegion))
				{
					return;
				}
			}
			AddSelfToRenderChain(chain, Layer);
		}

		protected override Lime.RenderObject GetRenderObject()
		{
			if (Parent.AsWidget == null)
			{
				return null;
			}

			if (!GetArgs(out var arg1, out var arg2))
			{
				return null;
			}

			if (!arg1.GloballyVisible)
			{
				return null;
			}

			var texture1 = arg1.GetTexture();
			var texture2 = arg2.GetTexture();
			if (texture1 == null || texture2 == null)
			{
				return null;
			}

			var ro = RenderObjectPool<RenderObject>.Acquire();
			// Inherited blending takes the parent's global blending.
			ro.Material = GetMaterial(Blending == Blending.Inherited ? Parent.AsWidget.GlobalBlending : Blending);
			ro.RefractionStrength = RefractionStrength;
			ro.Arg1Texture = texture1;
			ro.Arg2Texture = texture2;
			// Scaling by size and then applying the local-to-parent transform maps the unit square
			// onto the arg's rectangle in parent space.
			ro.Arg1Transform = Matrix32.Scaling(arg1.Size) * arg1.CalcLocalToParentTransform();
			ro.Arg2Transform = Matrix32.Scaling(arg2.Size) * arg2.CalcLocalToParentTransform();
			ro.Arg1UVTransform = arg1.UVTransform;
			ro.Arg2UVTransform = arg2.UVTransform;
			ro.LocalToWorldTransform = Parent.AsWidget.LocalToWorldTransform;
			ro.Color = arg1.Color * Parent.AsWidget.GlobalColor;
			ro.Color2 = arg2.Color * Parent.AsWidget.GlobalColor;
			return ro;
		}

		private GlassRefractionMaterial GetMaterial(Blending currentBlending)
		{
			// One material is kept and rebuilt only when the blending mode differs from the last
			// one used.
			if (material == null || blending != currentBlending)
			{
				blending = currentBlending;
				material = new GlassRefractionMaterial(blending);
			}
			return material;
		}

		private class RenderObject : Lime.RenderObject
		{
			private const int VerticesCount = 4;
			private const int IndicesCount = 6;
			public Matrix32 LocalToWorldTransform;
			public Matrix32 Arg1Transform;
			public Matrix32 Arg2Transform;
			public Matrix32 Arg1UVTransform;
			public Matrix32 Arg2UVTransform;
			public GlassRefractionMaterial Material;
			public float RefractionStrength;
			public ITexture Arg1Texture;
			public ITexture Arg2Texture;
			public Color4 Color;
			public Color4 Color2;

			private readonly Mesh<Vertex> mesh = new Mesh<Vertex>
			{
				Vertices = new Vertex[VerticesCount],
				Indices = new ushort[IndicesCount],
				AttributeLocations = new[] { 0, 1, 9, 2, 3 }
			};

			static readonly Vector2[] rect = {
				new Vector2(0, 0),
				new Vector2(1, 0),
				new Vector2(1, 1),
				new Vector2(0, 1),
			};

			[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 40)]
			private struct Vertex
			{
				public Vector2 Pos;
				public Color4 Color;
				public Color4 Color2;
				public Vector2 UV1;
				public Vector2 UV2;
			}

			public override void Render()
			{
				// Pending batched draws are flushed first, since the quad below is drawn straight
				// through PlatformRenderer.
				Renderer.CurrentRenderList.Flush();
				var localToWorldTransform = LocalToWorldTransform * Renderer.Transform2;

				var arg1Transform = Arg1Transform.CalcInversed();
				var arg2Transform = Arg2Transform.CalcInversed();

				for (int i = 0; i < VerticesCount; i++)
				{
					var vertex = mesh.Vertices[i];
					// Corners come from the first arg's rectangle. Its inverse transform takes
					// them back to the unit square for UV1, and the second arg's inverse gives
					// where the same point falls on that arg for UV2.
					vertex.Pos = rect[i] * Arg1Transform;
					vertex.Color = Color;
					vertex.Color2 = Color2;
					vertex.UV1 = vertex.Pos * arg1Transform * Arg1UVTransform;
					vertex.UV2 = vertex.Pos * arg2Transform * Arg2UVTransform;
					vertex.Pos = localToWorldTransform * vertex.Pos;
					Arg1Texture?.TransformUVCoordinatesToAtlasSpace(ref vertex.UV1);
					Arg2Texture?.TransformUVCoordinatesToAtlasSpace(ref vertex.UV2);
					mesh.Vertices[i] = vertex;
				}
				mesh.DirtyFlags |= MeshDirtyFlags.Vertices;

				// Runs for i = 1 and 2, giving triangles (0,1,2) and (0,2,3) that cover the quad.
				for (int i = 1, j = 0; i <= 2; i++)
				{
					mesh.Indices[j++] = 0;
					mesh.Indices[j++] = (ushort)(i + 0);
					mesh.Indices[j++] = (ushort)(i + 1);
				}
				mesh.DirtyFlags |= MeshDirtyFlags.Indices;
				
				PlatformRenderer.SetTexture(0, Arg1Texture?.AtlasTexture);
				PlatformRenderer.SetTexture(1, Arg2Texture?.AtlasTexture);
				Material.Strength = RefractionStrength;
				for (var pass = 0; pass < Material.PassCount; pass++)
				{
					Material.Apply(pass);
					mesh.DrawIndexed(0, 6, 0);
				}
			}

			protected override void OnRelease()
			{
				Material = null;
				Arg1Texture = null;
				Arg2Texture = null;
			}
		}
	}
}
