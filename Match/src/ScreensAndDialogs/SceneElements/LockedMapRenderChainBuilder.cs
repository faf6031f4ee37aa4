/*
 * Decides each frame which parts of a LockedMapPresenter are drawn and which get a mask, then adds
 * the frame itself to the chain. The frame's global rectangle is clipped by the chain's clip
 * region. A strip along the frame's bottom, MaskValuableHeight high, is mapped into world space.
 * Parts are checked in order: the first ones touching the strip, up to the number of masks, are
 * masked and hidden, and the rest are visible when they touch the clipped frame.
 */
using System;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class LockedMapRenderChainBuilder : IRenderChainBuilder
	{
		private Frame owner { get; }

		private LockedMapPresenter presenter { get; }

		public LockedMapRenderChainBuilder(Frame owner, LockedMapPresenter presenter)
		{
			this.owner = owner;
			this.presenter = presenter;
		}

		public void AddToRenderChain(RenderChain chain)
		{
			if (owner == null || owner.Width <= 0 || owner.Height <= 0 || !owner.GloballyVisible)
			{
				return;
			}

			var boundingRect = new Rectangle(Vector2.Zero, owner.Size);
			var frameClipRegion = Rectangle.Intersect(CalcGlobalBoundingRect(boundingRect), chain.ClipRegion);

			// A frame wholly outside the clip region adds nothing, and mask and part state stay as
			// the last pass left them.
			if (frameClipRegion.Equals(Rectangle.Empty))
			{
				return;
			}

			// The strip runs from corner (0, Height - MaskValuableHeight) to (Width, Height); with
			// Height 900 and 100 it runs from y 800 to 900.
			var maskClipRegion = new Rectangle(new Vector2(0.0f, owner.Height - presenter.MaskValuableHeight), owner.Size);
			var globRect = CalcGlobalBoundingRect(maskClipRegion);

			// Masks are reset so that only those applied in this pass render.
			foreach (var mask in presenter.PartMasks)
			{
				mask.Enabled = false;
			}

			var maskedElementsCount = 0;

			foreach (var part in presenter.Parts)
			{
				var imageRect = part.Image.CalcGlobalBoundingRect();

				// Edges count as touching, and once both masks are used, later parts in the strip
				// stay unmasked.
				var hide = maskedElementsCount < presenter.PartMasks.Length &&
						   imageRect.BX >= globRect.AX && imageRect.BY >= globRect.AY &&
						   imageRect.AX <= globRect.BX && imageRect.AY <= globRect.BY;

				if (hide)
				{
					presenter.PartMasks[maskedElementsCount++].Apply(part.Image);
				}

				part.Visible = !hide &&
					imageRect.BX >= frameClipRegion.AX && imageRect.BY >= frameClipRegion.AY &&
					imageRect.AX <= frameClipRegion.BX && imageRect.AY <= frameClipRegion.BY;
			}

			AddSelfToRenderChain(chain, owner.Layer);
		}

		protected void AddSelfToRenderChain(RenderChain chain, int layer)
		{
			if (layer == 0)
			{
				if (owner.PostPresenter != null)
				{
					chain.Add(owner, owner.PostPresenter);
				}
				if (owner.Presenter != null)
				{
					chain.Add(owner, owner.Presenter);
				}
			}
			else
			{
				var prevLayer = chain.CurrentLayer;
				chain.CurrentLayer = layer;
				AddSelfToRenderChain(chain, 0);
				chain.CurrentLayer = prevLayer;
			}
		}

		/// <summary>
		/// Maps the rectangle's four corners by the owner's local-to-world matrix and returns their
		/// bounds; globB works out to the mapped (BX, BY) corner. With only a translation of (10,
		/// 20), (0, 0)-(5, 5) gives (10, 20)-(15, 25).
		/// </summary>
		private Rectangle CalcGlobalBoundingRect(Rectangle boundingRect)
		{
			var matrix = owner.LocalToWorldTransform;
			var m11 = matrix.UX;
			var m12 = matrix.UY;
			var m21 = matrix.VX;
			var m22 = matrix.VY;
			var m31 = matrix.TX;
			var m32 = matrix.TY;
			var x = boundingRect.AX * m11;
			var y = boundingRect.AX * m12;
			var num1 = boundingRect.AY * m21 + m31;
			var num2 = boundingRect.AY * m22 + m32;
			var globAX = x + num1;
			var globAY = y + num2;
			var num3 = boundingRect.BX * m11 + num1;
			var num4 = boundingRect.BX * m12 + num2;
			var num5 = x + boundingRect.BY * m21 + m31;
			var num6 = y + boundingRect.BY * m22 + m32;
			var globBX = num3 + num5 - globAX;
			var globBY = num4 + num6 - globAY;
			var val = new Rectangle(globAX, globAY, globAX, globAY);
			if (num3 < val.AX)
			{
				val.AX = num3;
			}
			if (num3 > val.BX)
			{
				val.BX = num3;
			}
			if (num4 < val.AY)
			{
				val.AY = num4;
			}
			if (num4 > val.BY)
			{
				val.BY = num4;
			}
			if (num5 < val.AX)
			{
				val.AX = num5;
			}
			if (num5 > val.BX)
			{
				val.BX = num5;
			}
			if (num6 < val.AY)
			{
				val.AY = num6;
			}
			if (num6 > val.BY)
			{
				val.BY = num6;
			}
			if (globBX < val.AX)
			{
				val.AX = globBX;
			}
			if (globBX > val.BX)
			{
				val.BX = globBX;
			}
			if (globBY < val.AY)
			{
				val.AY = globBY;
			}
			if (globBY > val.BY)
			{
				val.BY = globBY;
			}
			return val;
		}

		public IRenderChainBuilder Clone(Node newOwner) => throw new NotSupportedException();
	}
}
