/*
 * Typed wrapper over a font editor scene. The constructor finds five named children by
 * "@"-prefixed ids and wraps each one in a nested class. Each wrapper's It property casts the
 * stored node to its expected Lime type on every access, so a mismatched node type throws only
 * when It is read. Legend's methods each start one named animation on its node and return the node
 * as a Frame for chaining. The non-generic FontEditor fixes the root type to Frame.
 */
using Lime;


namespace SpaceRanger.Scenes
{
	public class FontEditor : FontEditor<Frame>
	{
		public FontEditor(Node node) : base(node) { }
	}

	public class FontEditor<T> : ParsedNode
		where T : Node
	{
		public readonly Label _Label;
		public readonly LabelSDF _LabelSDF;
		public readonly ScrollView _ScrollView;
		public readonly Legend _Legend;
		public readonly Count _Count;

		public T It { get { return (T)Node; } }

		public FontEditor(Node node)
		{
			// Node must be set first because every Find call below reads it.
			Node = node;
			_Label = new Label(Node.Find<Node>("@Label"));
			_LabelSDF = new LabelSDF(Node.Find<Node>("@LabelSDF"));
			_ScrollView = new ScrollView(Node.Find<Node>("@ScrollView"));
			_Legend = new Legend(Node.Find<Node>("@Legend"));
			_Count = new Count(Node.Find<Node>("@Count"));
		}


		public class Label : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public Label(Node node) { Node = node; }
		}

		public class LabelSDF : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public LabelSDF(Node node) { Node = node; }
		}

		public class ScrollView : ParsedNode
		{
			public Lime.Frame It { get { return (Lime.Frame)Node; } }

			public ScrollView(Node node) { Node = node; }
		}

		public class Legend : ParsedNode
		{
			public Lime.Frame It { get { return (Lime.Frame)Node; } }

			public Legend(Node node) { Node = node; }

			/// <summary>
			/// Each RunAnimation method passes its own fixed animation name. A name missing from
			/// the scene is handled by Lime, not here.
			/// </summary>
			public Lime.Frame RunAnimationDef()
			{
				Node.RunAnimation("Def");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationKerningInc()
			{
				Node.RunAnimation("KerningInc");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationKerningDec()
			{
				Node.RunAnimation("KerningDec");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationSaveAs()
			{
				Node.RunAnimation("SaveAs");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationClose()
			{
				Node.RunAnimation("Close");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationSearchByIndex()
			{
				Node.RunAnimation("SearchByIndex");
				return (Lime.Frame)Node;
			}
		}

		public class Count : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public Count(Node node) { Node = node; }
		}
	}
}
