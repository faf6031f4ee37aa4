/*
 * Tangerine-registered sample widget that can serve as a scene root. It starts with a random Test
 * string and draws a fixed red 100×100 square through a pooled render object.
 */
using System.Globalization;
using Lime;
using Yuzu;

namespace SpaceRanger
{
	[TangerineRegisterNode(CanBeRoot = true)]
	public class ExampleWidget : Widget
	{
		[YuzuMember]
		public string Test { get; set; }
		
		public ExampleWidget()
		{
			Presenter = DefaultPresenter.Instance;
			Test = Mathf.RandomFloat().ToString(CultureInfo.InvariantCulture);
		}
		
		protected override Lime.RenderObject GetRenderObject()
		{
			// Captures the widget's render state now, because Render may run later.
			var ro = RenderObjectPool<RenderObject>.Acquire();
			ro.CaptureRenderState(this);
			return ro;
		}

		private class RenderObject : WidgetRenderObject
		{
			public override void Render()
			{
				PrepareRenderState();
				Renderer.DrawRect(0, 0, 100, 100, Color4.Red);
			}
		}
	}
}
