/*
 * Draws a frame from its child images, with some of them swapped for a masked version. The image
 * with the mask id becomes the mask and each other image becomes a Part. A clone of the mask gives
 * a second mask, so at most two parts can be masked at once. LockedMapRenderChainBuilder sets
 * Part.Visible and applies masks each frame, and GetRenderObject then gathers the visible parts
 * and the combiner of each enabled mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class LockedMapPresenter : IPresenter
	{
		private class RenderObject : WidgetRenderObject
		{
			public readonly RenderObjectList Objects = new RenderObjectList();

			protected override void OnRelease() => Objects.Clear();

			public override void Render() => Objects.Render();

		}

		public class Part
		{
			public readonly Image Image;
			public bool Visible;
			public Part(Image image)
			{
				Image = image;
			}
		}

		public class PartMask
		{
			public readonly Image MaskImage;
			public readonly ImageCombiner ImageCombiner = new ImageCombiner();
			public bool Enabled;

			public PartMask(Image maskImage)
			{
				MaskImage = maskImage;
				ImageCombiner.PushToNode(MaskImage.Parent);
			}

			public void Apply(Image image)
			{
				Enabled = true;
				MaskImage.Unlink();
				ImageCombiner.Unlink();
				// The index is taken after both unlinks, and the two inserts at it leave combiner,
				// mask and image in that order; for example, an image at 3 gives combiner 3, mask
				// 4, image 5.
				var index = image.Parent.Nodes.IndexOf(image);
				image.Parent.Nodes.Insert(index, MaskImage);
				image.Parent.Nodes.Insert(index, ImageCombiner);
			}
		}

		public Part[] Parts { get; }

		public PartMask[] PartMasks { get; } = new PartMask[2];

		public float MaskValuableHeight { get; }

		public LockedMapPresenter(Frame owner, string maskId)
		{
			var images = owner.Nodes.OfType<Image>().ToList();
			List<Image> parts = new List<Image>();
			Image mask = null;

			foreach (var image in images)
			{
				if (image.Id == maskId)
				{
					mask = image;
					continue;
				}
				parts.Add(image);
			}
			Parts = parts.Select(i => new Part(i)).ToArray();
			if (mask == null)
			{
				// Throws when no child image has the mask id.
				throw new ArgumentException();
			}
			PartMasks[0] = new PartMask(mask);
			var maskClone = mask.Clone<Image>();
			maskClone.PushToNode(mask.Parent);
			PartMasks[1] = new PartMask(maskClone);

			// A third of the mask's scaled height; for example, height 300 at scale 1 gives 99.9.
			MaskValuableHeight = mask.Height * mask.Scale.Y * 0.333f;
		}

		public Lime.RenderObject GetRenderObject(Node node)
		{
			var ro = RenderObjectPool<RenderObject>.Acquire();
			foreach (var part in Parts.Where(p => p.Visible))
			{
				if (part.Visible)
				{
					ro.Objects.Add(DefaultPresenter.Instance.GetRenderObject(part.Image));
				}

			}
			foreach (var mask in PartMasks)
			{
				if (mask.Enabled)
				{
					ro.Objects.Add(DefaultPresenter.Instance.GetRenderObject(mask.ImageCombiner));
				}
			}
			return ro;
		}

		public bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			var widget = (Frame)node;
			if (!widget.HitTestTarget || (widget.HitTestMethod == HitTestMethod.BoundingRect && !widget.BoundingRectHitTest(args.Point)))
				return false;
			args.Node = node;
			return true;
		}

		public IPresenter Clone() => throw new NotSupportedException();
	}
}
