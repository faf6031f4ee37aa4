/*
 * Typed wrapper over a scene whose Dialog child plays "ConnectionLost" and "ConnectionReturns"
 * animations. The non-generic form loads the scene itself from the asset bundle.
 */
using Lime;

namespace SpaceRanger.Scenes
{
	public class InternetConnectionNotification : InternetConnectionNotification<Frame>
	{
		public const string AssetPath = "Shell/InternetConnectionNotification";

		public InternetConnectionNotification() : base((Frame)Node.CreateFromAssetBundle(AssetPath)) { }
	}

	public class InternetConnectionNotification<T> : ParsedNode
		where T : Node
	{
		public readonly Dialog _Dialog;

		public T It { get { return (T)Node; } }

		public InternetConnectionNotification(Node node)
		{
			Node = node;
			_Dialog = new Dialog(Node.Find<Node>("@Dialog"));
		}


		public class Dialog : ParsedNode
		{
			public Lime.Frame It { get { return (Lime.Frame)Node; } }

			public Dialog(Node node) { Node = node; }

			/// <summary>
			/// Both animation methods return the dialog node as a Frame, so calls can be chained.
			/// </summary>
			public Lime.Frame RunAnimationConnectionLost()
			{
				Node.RunAnimation("ConnectionLost");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationConnectionReturns()
			{
				Node.RunAnimation("ConnectionReturns");
				return (Lime.Frame)Node;
			}
		}
	}
}
