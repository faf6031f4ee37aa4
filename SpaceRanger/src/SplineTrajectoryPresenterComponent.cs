/*
 * Draws a Spline node as a thick strip, either flat-colored or textured along its length. The
 * component holds the serialized settings and pushes each change into a SplinePresenter, which it
 * adds to its owner's compound presenter. Each frame the presenter samples the spline into a
 * render object holding vertices and per-vertex normals, and that object draws one quad per
 * segment. Cloning gives the copy its own presenter. On its first Update the copy removes a
 * SplinePresenter already on its owner before adding its own.
 */
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;

using Color = Lime.Color4;

namespace SpaceRanger
{
	[AllowedComponentOwnerTypes(typeof(Spline))]
	[TangerineRegisterComponent]
	public class SplineTrajectoryPresenterComponent : NodeBehavior
	{		
		/// <summary>
		/// Set only on clones. It tells the first Update to remove an existing SplinePresenter from
		/// the owner.
		/// </summary>
		private bool wasCloned;
		private float thickness;
		private float step;
		private Color color;
		private ITexture texture;
		private float tiling;
		private float tileOffset;
		private int tileCount;
		private bool constTiling;
		private bool clamp;
		private bool swapUV;
		private bool invertU;
		private bool invertV;
		
		[YuzuMember]
		public float Thickness
		{
			get { return thickness; }
			set
			{
				if (thickness != value)
				{
					thickness = value;
					presenter.Thickness = thickness;
				}
			}
		}
		
		[YuzuMember]
		public float Step
		{
			get { return step; }
			set
			{
				if (step != value)
				{
					// Zero or negative steps become 1, so CalcPoints gets a positive sampling
					// distance.
					step = value <= 0 ? 1 : value;
					presenter.Step = step;
				}
			}
		}
		
		[YuzuMember]
		public Color Color
		{
			get { return color; }
			set
			{
				if (color != value)
				{
					color = value;
					presenter.Color = color;
				}
			}
		}
		
		[YuzuMember]
		public ITexture Texture
		{
			get { return texture; }
			set
			{
				if (texture != value)
				{
					texture = value;
					presenter.Texture = texture;
				}
			}
		}

		[YuzuMember]
		public float Tiling
		{
			get { return tiling; }
			set
			{
				if (tiling != value)
				{
					tiling = value;
					presenter.Tiling = tiling;
				}
			}
		}

		[YuzuMember]
		public float TileOffset
		{
			get { return tileOffset; }
			set
			{
				if (tileOffset != value)
				{
					tileOffset = value;
					presenter.TileOffset = tileOffset;
				}
			}
		}

		[YuzuMember]
		public bool ConstTiling
		{
			get { return constTiling; }
			set
			{
				if (constTiling != value)
				{
					constTiling = value;
					presenter.ConstTiling = constTiling;
				}
			}
		}

		[YuzuMember]
		public int TileCount
		{
			get { return tileCount; }
			set
			{
				if (tileCount != value)
				{
					tileCount = value;
					presenter.TileCount = tileCount;
				}
			}
		}

		[YuzuMember]
		public bool SwapUV
		{
			get { return swapUV; }
			set
			{
				if (swapUV != value)
				{
					swapUV = value;
					presenter.SwapUV = swapUV;
				}
			}
		}
		
		[YuzuMember]
		public bool InvertU
		{
			get { return invertU; }
			set
			{
				if (invertU != value)
				{
					invertU = value;
					presenter.InvertU = invertU;
				}
			}
		}
		
		[YuzuMember]
		public bool InvertV
		{
			get { return invertV; }
			set
			{
				if (invertV != value)
				{
					invertV = value;
					presenter.InvertV = invertV;
				}
			}
		}

		[YuzuMember]
		public bool Clamp
		{
			get { return clamp; }
			set
			{
				if (clamp != value)
				{
					clamp = value;
					presenter.Clamp = clamp;
				}
			}
		}

		/// <summary>
		/// Field initializers run before the constructor body, so the setters called there already
		/// have a presenter to update.
		/// </summary>
		private SplinePresenter presenter = new SplinePresenter();
		
		
		public SplineTrajectoryPresenterComponent()
		{
			Thickness = 30;
			Color = Color.White;
			Step = 30;
			Tiling = 1;
		}
		
		/// <summary>
		/// Detaches from the previous owner. It attaches at once only when the new owner is under
		/// the current root; otherwise attaching waits for Update while wasApplied is false.
		/// </summary>
		protected override void OnOwnerChanged(Node oldOwner)
		{
			base.OnOwnerChanged(oldOwner);
			if (oldOwner != null)
			{
				oldOwner.RenderChainBuilder = null;
				oldOwner.CompoundPresenter.Remove(presenter);
			}
			if (Owner != null && Owner.DescendantOf(WidgetContext.Current.Root))
			{
				Owner.CompoundPresenter.Add(presenter);
				Owner.RenderChainBuilder = Owner;
				wasApplied = true;
			}
		}
		
		private bool wasApplied;		
		public override void Update(float delta)
		{
			// Runs once on a clone: the first SplinePresenter already on the owner is removed, and
			// the wasApplied branch below then adds this component's own presenter.
			if (wasCloned)
			{
				wasCloned = false;
				Owner.CompoundPresenter.Remove(
					Owner.CompoundPresenter
					.OfType<SplinePresenter>()
					.FirstOrDefault());
			}
			base.Update(delta);
			if (!wasApplied)
			{
				wasApplied = true;
				Owner.RenderChainBuilder = Owner;
				Owner.CompoundPresenter.Add(presenter);
			}
		}
		
		public override NodeComponent Clone()
		{
			var clone = (SplineTrajectoryPresenterComponent)base.Clone();
			clone.wasCloned = true;
			clone.wasApplied = false;
			// A fresh presenter is built from the current settings, so the clone and the source do
			// not hold the same presenter object.
			clone.presenter = new SplinePresenter
			{
				Thickness = Thickness,
				Tiling = Tiling,
				Step = Step,
				Color = Color,
				Texture = Texture,
				TileOffset = TileOffset,
				SwapUV = SwapUV,
				Clamp = Clamp,
				TileCount = TileCount,
				ConstTiling = ConstTiling,
				InvertU = InvertU,
				InvertV = InvertV
			};
			return clone;
		}
		
		[NodeComponentDontSerialize]
		public class SplinePresenter : IPresenter
		{
			public class RenderObject : WidgetRenderObject
			{
				/// <summary>
				/// Vertices is replaced on each GetRenderObject call, while Normals is reused and
				/// appended to. OnRelease therefore clears both before the object goes back to the
				/// pool.
				/// </summary>
				public List<Vector2> Vertices = new List<Vector2>();
				public List<Vector2> Normals = new List<Vector2>();
				
				public bool Closed;
				public float Thickness;
				public ITexture Texture;
				public Color Color;
				public float Tiling;
				public float TileOffset;
				public bool SwapUV;
				public bool Clamp;
				public float Length;
				public bool ConstTiling;
				public int TileCount;
				public bool InvertU;
				public bool InvertV;
			
				protected override void OnRelease()
				{
					Vertices.Clear();
					Normals.Clear();
				}
				
				public override void Render()
				{
					PrepareRenderState();
					
					// Without SwapUV, the distance along the path goes into UV.Y and the
					// across-strip coordinate into UV.X. InvertU and InvertV negate them.
					Vector2 uVec = SwapUV ? Vector2.Right : Vector2.Down;
					Vector2 vVec = SwapUV ? Vector2.Down : Vector2.Right;
					
					uVec *= InvertU ? -1 : 1;
					vVec *= InvertV ? -1 : 1;
						
					// With fewer than two vertices there is no segment to draw.
					if (Vertices.Count < 2)
						return;
						
					// uv accumulates the path length walked so far. Each segment maps its start
					// and end distances to uv0 and uv1.
					float uv = 0;
					for (int i = 0; i < Vertices.Count - 1; i++)
					{
						Vector2 A = Vertices[i];
						Vector2 B = Vertices[i + 1];
						
						// Corners sit half the thickness to each side of the centerline along each
						// end's normal, so adjacent quads share their edges.
						Vector2 vA = Normals[i] * Thickness / 2;
						Vector2 vB = Normals[i + 1] * Thickness / 2;
							
						if (Texture != null)
						{
							float uv0, uv1;
							int imageSize = SwapUV ? Texture.ImageSize.Width : Texture.ImageSize.Height;
							if (Clamp || ConstTiling)
							{
								// Example: Length 500, image side 100 and Tiling 1 give tileCount
								// 5, so a point 250 units along maps to 2.5 plus TileOffset. The
								// int cast truncates, so Length 550 also gives 5.
								int tileCount = ConstTiling ? TileCount : (int)(Length / imageSize * Tiling);
								uv0 = (uv) / Length * tileCount  + TileOffset;
								uv += (B - A).Length;
								uv1 = (uv) / Length * tileCount + TileOffset;
							}
							else
							{
						
								// Unclamped mode repeats the texture every imageSize / Tiling units of
								// path length, using the side SwapUV chooses for imageSize above.
								uv0 = uv / imageSize * Tiling + TileOffset;
								uv += (B - A).Length;
								uv1 = uv / imageSize * Tiling + TileOffset;
							}
							// The corner order a, b, c, d walks around the quad, so the
							// four-vertex fan draws it as two triangles.
							DrawQuadTextured(A - vA, A + vA, B + vB, B - vB, uv0, uv1, uVec, vVec);
						}
						else
							DrawQuad(A - vA, A + vA, B + vB, B - vB);
					}
				}
				
				private void DrawQuadTextured(
					Vector2 a, Vector2 b, Vector2 c, Vector2 d, 
					float uv0, float uv1, 
					Vector2 uVec, Vector2 vVec)
				{
					// a and d lie on the minus-normal side and get no vVec. b and c get vVec
					// added, so the texture spans 0 to 1 across the strip.
					var vertices = new Vertex[4] {
						new Vertex { Pos = a, Color = Color, UV1 = uv0 * uVec, },
						new Vertex { Pos = b, Color = Color, UV1 = uv0 * uVec + vVec,},
						new Vertex { Pos = c, Color = Color, UV1 = uv1 * uVec + vVec,},
						new Vertex { Pos = d, Color = Color, UV1 = uv1 * uVec, },
					};
					Renderer.DrawTriangleFan(
						Texture, 
						null, 
						vertices, 
						vertices.Length);
				}
				
				private void DrawQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
				{ 
					var vertices = new Vertex[4] {
						new Vertex { Pos = a, Color = Color, },
						new Vertex { Pos = b, Color = Color,},
						new Vertex { Pos = c, Color = Color,},
						new Vertex { Pos = d, Color = Color, },
					};
					Renderer.DrawTriangleFan(
						null, 
						null, 
						vertices, 
						vertices.Length);
				}
			}
			
			public float Thickness;
			public float Tiling;
			public float Step;
			public Color Color;
			public ITexture Texture;
			public float TileOffset;
			public bool SwapUV;
			public bool Clamp;
			public int TileCount;
			public bool ConstTiling;
			public bool InvertU;
			public bool InvertV;

			/// <summary>
			/// Sampling, normals and length are recomputed on every call, and the presenter's
			/// current settings are copied onto the render object.
			/// </summary>
			public Lime.RenderObject GetRenderObject(Node node)
			{
				float spline = 0;
				var ro = RenderObjectPool<RenderObject>.Acquire();
				var spline_ = node as Spline;
				ro.CaptureRenderState(spline_);
				ro.Vertices = spline_.CalcPoints(Step).ToList();
				// For a closed spline the first sample is dropped. The loop is closed again below
				// by appending the first vertex and normal.
				if (spline_.Closed)
					ro.Vertices.RemoveAt(0);
				
				for (int i = 0; i < ro.Vertices.Count; i++)
				{
					Vector2 normal = Vector2.Zero;
					// Each normal is perpendicular to the sum of the incoming and outgoing
					// segments. Closed splines wrap to the other end for a missing neighbor, while
					// open ends use their single segment. Example: points (0,0), (10,0), (10,10)
					// give the middle point the tangent (10,10) and a normal of about (-0.707,
					// 0.707).
					int next = spline_.Closed && i + 1 >= ro.Vertices.Count ? 0 : i + 1;
					if (next < ro.Vertices.Count)
					{
						Vector2 v = ro.Vertices[next] - ro.Vertices[i];
						normal += v;
						// Length sums only outgoing segments, so each segment is counted once,
						// including the wrap-around segment of a closed spline.
						spline += v.Length;
					}
                    
					int prev = spline_.Closed && i == 0 ? ro.Vertices.Count - 1 : i - 1;
					if (prev >= 0)
					{
						Vector2 v = ro.Vertices[i] - ro.Vertices[prev];
						normal += v;
					}
					ro.Normals.Add(GetVectorNormal(normal));
				}
				if (spline_.Closed)
				{
					ro.Vertices.Add(ro.Vertices.First());
					ro.Normals.Add(ro.Normals.First());
				}
				ro.Length = spline;
				ro.Closed = spline_.Closed;
				ro.Clamp = Clamp;
				ro.Color = Color;
				ro.Thickness = Thickness;
				ro.Texture = Texture;
				ro.Tiling = Tiling;
				ro.TileCount = TileCount;
				ro.ConstTiling = ConstTiling;
				ro.TileOffset = TileOffset;
				ro.SwapUV = SwapUV;
				ro.InvertU = InvertU;
				ro.InvertV = InvertV;
				return ro;
			}
            
			private static Vector2 GetVectorNormal(Vector2 v)
			{
				// Rotates by 90 degrees, then scales to unit length.
				var normal_vec = new Vector2(-v.Y, v.X);
				normal_vec = normal_vec.Normalized;
				return normal_vec;
			}

			public bool PartialHitTest(Node node, ref HitTestArgs args)
			{
				// The strip never reports a hit.
				return false;
			}

			public IPresenter Clone()
			{
				// MemberwiseClone is shallow, so the copy shares the Texture reference.
				return (IPresenter)MemberwiseClone();
			}
		}
	}
}
