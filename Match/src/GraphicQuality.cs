/*
 * Prunes a node tree to match the current graphics level. Each Level maps to an Options entry
 * giving the shadow quality it allows, and Apply walks the tree with it, disposing nodes that
 * don't fit. The debug menu toggles Current between the two levels, which takes effect on the next
 * Apply.
 */
using System.Collections.Generic;
using Lime;
using RainbowDash;

namespace Match
{
	public class GraphicQuality
	{
		private static readonly Dictionary<Level, Options> qualityOptions =
			new Dictionary<Level, Options>()
			{
				{
					Level.Low, new Options()
					{
						Shadows = SpaceRanger.QualityRequirementsComponent.ShadowQuality.Low
					}
				},
				{
					Level.High, new Options()
					{
						Shadows = SpaceRanger.QualityRequirementsComponent.ShadowQuality.Medium
					}
				},
			};

		public static Level Current = Level.High;

		public static void Apply(Node node)
		{
			Options options = qualityOptions[Current];
			CheckForQualityRequirements(node, options);
		}

		private static void CheckForQualityRequirements(Node node, Options options)
		{
			// Walks children backwards so that unlinking one doesn't shift the indices still to
			// visit, and a removed node's subtree isn't visited. At Low every FakeShadows node
			// goes. At any level, a node whose component names a shadow quality other than the
			// current one goes; for example, at High (Medium shadows) a node requiring Low is
			// removed.
			for (int i = node.Nodes.Count - 1; i >= 0 ; --i) {
				var initNode = node.Nodes[i];
				if (initNode is SpaceRanger.FakeShadows &&
					options.Shadows == SpaceRanger.QualityRequirementsComponent.ShadowQuality.Low) 
				{
					initNode.UnlinkAndDispose();
					continue;
				} else if (initNode.Components.Count > 0) {
					var qualityRequirements = initNode.Components.Get<SpaceRanger.QualityRequirementsComponent>();
					if (qualityRequirements != null && 
						qualityRequirements.Shadows != SpaceRanger.QualityRequirementsComponent.ShadowQuality.NoRequirements && 
						qualityRequirements.Shadows != options.Shadows) 
					{
						initNode.UnlinkAndDispose();
						continue;
					}
				}
				CheckForQualityRequirements(initNode, options);
			}
		}

		public static void FillDebugMenuItems(Menu menu)
		{
			var section = menu.Section(string.Format("Graphics quality (Current: {0})", Current));
			var switchTo = Current == Level.High ? Level.Low : Level.High;
			section.Item(string.Format("Switch to {0}", switchTo), () => Current = switchTo);
		}

		private class Options
		{
			public SpaceRanger.QualityRequirementsComponent.ShadowQuality Shadows;
		}

		public enum Level
		{
			Low = 0,
			High = 1,
		}
	}
}
