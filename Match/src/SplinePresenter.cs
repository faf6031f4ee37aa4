/*
 * Draws a spline as a polyline sampled every 10 units, with white-to-black segments and a
 * red-to-blue normal at the start of each segment. Each line is a one-unit-wide quad drawn as a
 * triangle fan.
 */
using Lime;

namespace Match
{
	public class SplinePresenter : CustomPresenter<Spline>
	{
		protected override void InternalRender(Spline spline)
		{
			spline.PrepareRendererState();
			DrawSpline(spline);
		}

		void DrawSpline(Spline spline)
		{
			float stepSize = 10;

			var tranform = spline.CalcTransitionToSpaceOf(spline);

			Vector2? prevPoint = null;
			var index = 0;

			// The first point only seeds prevPoint, so a spline yielding n points gives n-1
			// segments and n-1 normals.
			foreach (var p in spline.CalcPoints(stepSize)) {
				if (prevPoint != null) {
					DrawColoredLine(prevPoint.Value * tranform, p * tranform, Color4.White, Color4.Black);

					// Derivative is taken at stepSize * index, e.g. 0, 10, 20 for the first three
					// segments, then scaled to length 10.
					var normal = spline.CalcDerivative(stepSize * index).Normalized * 10;
					// Swapping components as (y, -x) turns the tangent 90 degrees into a normal.
					normal = new Vector2(normal.Y, -normal.X);
					DrawColoredLine(prevPoint.Value, prevPoint.Value + normal, Color4.Red, Color4.Blue);
					index++;
				}
				prevPoint = p;
			}
		}

		/// <summary>
		/// One shared vertex buffer, overwritten on every DrawColoredLine call.
		/// </summary>
		static Vertex[] v = new Vertex[4];

		public static void DrawColoredLine(Vector2 a, Vector2 b, Color4 color1, Color4 color2)
		{
			var d = b - a;
			// Half-width 0.5 on each side makes the line one unit wide; a=(0,0), b=(10,0) gives
			// corners (0,-0.5), (10,-0.5), (10,0.5), (0,0.5).
			var extent = d.Normalized * 0.5f;
			var perpendicularExtent = new Vector2(-extent.Y, extent.X);

			v[0] = new Vertex { Pos = a - perpendicularExtent, Color = color1 };
			v[1] = new Vertex { Pos = b - perpendicularExtent, Color = color2 };
			v[2] = new Vertex { Pos = b + perpendicularExtent, Color = color2 };
			v[3] = new Vertex { Pos = a + perpendicularExtent, Color = color1 };

			RendererWrapper.Current.DrawTriangleFan(null, null, v, v.Length);
		}
	}
}
