/*
 * Typed wrapper over a save conflict dialog that shows a device copy and a server copy side by
 * side. The constructor finds eleven "@"-prefixed children and wraps each in a nested class.
 * Buttons are exposed as Lime.Button and text fields as Lime.SimpleText, through It properties
 * that cast on every access. FutherProgressGroup has no It property and only offers "Device" and
 * "Server" animations, which it starts on its node before returning the node as a Frame. Callers
 * fill the device and server fields and react to the two buttons. The non-generic
 * SaveConflictDialog fixes the root type to Frame.
 */
using Lime;


namespace SpaceRanger.Scenes
{
	public class SaveConflictDialog : SaveConflictDialog<Frame>
	{
		public SaveConflictDialog(Node node) : base(node) { }
	}

	public class SaveConflictDialog<T> : ParsedNode
		where T : Node
	{
		public readonly FutherProgressGroup _FutherProgressGroup;
		public readonly BtnDevice _BtnDevice;
		public readonly CityNameDevice _CityNameDevice;
		public readonly SubProgressDevice _SubProgressDevice;
		public readonly CityNameServer _CityNameServer;
		public readonly SubProgressServer _SubProgressServer;
		public readonly BtnServer _BtnServer;
		public readonly CoinsServer _CoinsServer;
		public readonly CoinsLocal _CoinsLocal;
		public readonly ProgressDevice _ProgressDevice;
		public readonly ProgressServer _ProgressServer;

		public SaveConflictDialog(Node node)
		{
			// Set before the lookups, since each Find reads Node.
			Node = node;

			_FutherProgressGroup = new FutherProgressGroup(Node.Find<Node>("@FutherProgressGroup"));
			_BtnDevice = new BtnDevice(Node.Find<Node>("@BtnDevice"));
			_CityNameDevice = new CityNameDevice(Node.Find<Node>("@CityNameDevice"));
			_SubProgressDevice = new SubProgressDevice(Node.Find<Node>("@SubProgressDevice"));
			_CityNameServer = new CityNameServer(Node.Find<Node>("@CityNameServer"));
			_SubProgressServer = new SubProgressServer(Node.Find<Node>("@SubProgressServer"));
			_BtnServer = new BtnServer(Node.Find<Node>("@BtnServer"));
			_CoinsServer = new CoinsServer(Node.Find<Node>("@CoinsServer"));
			_CoinsLocal = new CoinsLocal(Node.Find<Node>("@CoinsLocal"));
			_ProgressDevice = new ProgressDevice(Node.Find<Node>("@ProgressDevice"));
			_ProgressServer = new ProgressServer(Node.Find<Node>("@ProgressServer"));
		}


		/// <summary>
		/// Offers no typed It accessor. The node is reachable only through Node, Widget or the
		/// Frame returned by its animation methods.
		/// </summary>
		public class FutherProgressGroup : ParsedNode
		{
			public FutherProgressGroup(Node node) { Node = node; }

			/// <summary>
			/// Starts the "Device" animation and returns the node cast to Frame, which throws if
			/// the node is not a Frame.
			/// </summary>
			public Lime.Frame RunAnimationDevice()
			{
				Node.RunAnimation("Device");
				return (Lime.Frame)Node;
			}

			public Lime.Frame RunAnimationServer()
			{
				Node.RunAnimation("Server");
				return (Lime.Frame)Node;
			}
		}

		/// <summary>
		/// The It cast is checked only when It is read, so a wrong node type surfaces at use, not
		/// construction.
		/// </summary>
		public class BtnDevice : ParsedNode
		{
			public Lime.Button It { get { return (Lime.Button)Node; } }

			public BtnDevice(Node node) { Node = node; }
		}

		public class CityNameDevice : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public CityNameDevice(Node node) { Node = node; }
		}

		public class SubProgressDevice : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public SubProgressDevice(Node node) { Node = node; }
		}

		public class CityNameServer : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public CityNameServer(Node node) { Node = node; }
		}

		public class SubProgressServer : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public SubProgressServer(Node node) { Node = node; }
		}

		public class BtnServer : ParsedNode
		{
			public Lime.Button It { get { return (Lime.Button)Node; } }

			public BtnServer(Node node) { Node = node; }
		}

		public class CoinsServer : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public CoinsServer(Node node) { Node = node; }
		}

		public class CoinsLocal : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public CoinsLocal(Node node) { Node = node; }
		}

		/// <summary>
		/// ProgressDevice and ProgressServer follow the same pattern, each exposing its node as
		/// SimpleText for that side's progress text.
		/// </summary>
		public class ProgressDevice : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public ProgressDevice(Node node) { Node = node; }
		}

		public class ProgressServer : ParsedNode
		{
			public Lime.SimpleText It { get { return (Lime.SimpleText)Node; } }

			public ProgressServer(Node node) { Node = node; }
		}
	}
}
