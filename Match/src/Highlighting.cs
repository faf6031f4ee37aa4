/*
 * Builds highlight spots by cloning the "BulletShape" template inside Root, one spot per Settings
 * entry, each paired with an additive copy at 5% opacity placed in front of it in the child order.
 * Settings holds parallel lists of world-position getters and scales. Each spot re-reads its
 * getter on every update and maps the result into Root's space. Init first removes every node with
 * the spot id, so calling it again replaces the old highlights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class Highlighting
	{
		const string SpotWidgetId = "spot";

		public readonly Widget Root;

		public Highlighting(Widget root)
		{
			Root = root;
		}

		public void Init(Settings settings)
		{
			Clear();
			// Positions and Scales are indexed together, so Scales needs at least as many entries
			// as Positions; both factory methods build them with equal length.
			for (int i = 0; i < settings.Positions.Count; i++)
			{
				Widget spot = CreateSpot(settings.Positions[i], settings.Scales[i]);
				Widget aura = spot.Clone<Widget>();
				aura.InsertBefore(spot);
				aura.Blending = Blending.Add;
				aura.Opacity = 0.05f;
			}
		}

		void Clear()
		{
			// ToArray takes a snapshot of the matches first, because unlinking nodes while still
			// walking Descendants would change the tree being enumerated.
			foreach (var node in Root.Descendants.Where(n => n.Id == SpotWidgetId).ToArray())
				node.UnlinkAndDispose();
		}

		Widget CreateSpot(Func<Vector2> posFunc, float radius)
		{
			var template = Root["BulletShape"];
			var res = template.Clone<Widget>();
			res.Scale = new Vector2(radius);
			res.Id = SpotWidgetId;
			res.Visible = true;
			// The world-to-Root transform is computed once, when the spot is created; each update
			// only re-reads the target position through posFunc.
			Matrix32 tr = The.World.CalcTransitionToSpaceOf(Root);
			res.Updated += _ => res.Position = tr.TransformVector(posFunc());
			res.InsertBefore(template);
			return res;
		}

		public class Settings {
			public static Settings FromWidget(Widget widget, float scale = 1)
			{
				return new Settings {
					Positions = new List<Func<Vector2>> { ToWoldPos(widget) },
					Scales = new List<float> { scale }
				};
			}

			public static Settings FromWidgets(List<Widget> widgets, float scale = 1)
			{
				return new Settings {
					Positions = widgets.Select(ToWoldPos).ToList(),
					Scales = widgets.Select(_ => scale).ToList()
				};
			}

			static Func<Vector2> ToWoldPos(Widget widget)
			{
				// The position is read when the delegate is called, not now, so a spot follows its
				// widget as it moves.
				return () => widget.CalcPositionInSpaceOf(The.World);
			}

			public List<Func<Vector2>> Positions = new List<Func<Vector2>>();
			public List<float> Scales = new List<float>();
		}
	}
}
