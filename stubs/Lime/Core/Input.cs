// Stand-in for the Lime engine: keys, window and widget input, gestures; driven by the host's taps and key presses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lime
{
	public enum Key
	{
		Unknown,
		Mouse0, Mouse1, Mouse2, Mouse0DoubleClick, Mouse1DoubleClick,
		Touch0, Touch1, Touch2, Touch3,
		MouseWheelUp, MouseWheelDown, MouseBack, MouseForward,
		Shift, Control, Alt, Win,
		Escape, Enter, Space, Tab, BackSpace, Delete, Insert, Home, End, PageUp, PageDown,
		Left, Right, Up, Down,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Number0, Number1, Number2, Number3, Number4, Number5, Number6, Number7, Number8, Number9,
		Tilde, Minus, Plus, EqualsSign, BracketLeft, BracketRight, Semicolon, Quote, Comma, Period, Slash, BackSlash,
		Back, Menu, Search,
	}

	/// <summary>
	/// Window input state. The host presses keys (<see cref="PressKey"/>), taps widgets
	/// (<see cref="Widget.Tap"/>), drags them (<see cref="Widget.Drag"/>) and types text; the changes take
	/// effect at the start of the next frame, and a press or release is seen by that frame's first update only.
	/// A tap or a drag is a finger's, one at a time: it presses the touch and mouse keys where it goes down.
	/// </summary>
	public class WindowInput
	{
		internal static readonly List<Widget> PendingTaps = new List<Widget>();

		private readonly HashSet<Key> down = new HashSet<Key>();
		private readonly HashSet<Key> pressedThisFrame = new HashSet<Key>();
		private readonly HashSet<Key> releasedThisFrame = new HashSet<Key>();
		private readonly HashSet<Key> consumed = new HashSet<Key>();
		private readonly List<(Key key, bool press)> pending = new List<(Key, bool)>();
		private readonly List<Key> releaseNextFrame = new List<Key>();
		private readonly Vector2[] touchPositions = new Vector2[4];
		private readonly Queue<Action> strokes = new Queue<Action>();
		private string pendingText = string.Empty;

		public Vector2 MousePosition { get; set; }
		public Matrix32 MousePositionTransform { get; set; } = Matrix32.Identity;
		public Vector3 Acceleration { get; set; }
		public string TextInput { get; private set; } = string.Empty;
		public InputSimulator Simulator { get; }

		public WindowInput()
		{
			Simulator = new InputSimulator(this);
		}

		/// <summary>
		/// The key goes down at the next frame and up at the frame after.
		/// </summary>
		public void PressKey(Key key)
		{
			lock (pending) {
				pending.Add((key, true));
				pending.Add((key, false));
			}
		}

		public void SetKeyState(Key key, bool pressed)
		{
			lock (pending) {
				pending.Add((key, pressed));
			}
		}

		/// <summary>
		/// A finger taps a point: it goes down there at the next frame and lifts at the frame after,
		/// when the widget it tapped is clicked.
		/// </summary>
		internal void Tap(Vector2 at, Widget widget)
		{
			lock (pending) {
				strokes.Enqueue(() => FingerDown(at));
				strokes.Enqueue(() => {
					FingerUp();
					PendingTaps.Add(widget);
				});
			}
		}

		/// <summary>
		/// A finger drags from one point to another: it goes down at the next frame (the gesture, if
		/// any, begins), moves the frame after (the gesture is recognized and changes), and lifts the
		/// frame after that (the gesture ends).
		/// </summary>
		internal void Drag(Vector2 from, Vector2 to, DragGesture gesture)
		{
			lock (pending) {
				strokes.Enqueue(() => {
					FingerDown(from);
					gesture?.Begin(from);
				});
				strokes.Enqueue(() => {
					SetTouchPosition(0, to);
					gesture?.Move(to);
				});
				strokes.Enqueue(() => {
					FingerUp();
					gesture?.End();
				});
			}
		}

		/// <summary>The first finger on the screen is also the mouse's button.</summary>
		private void FingerDown(Vector2 at)
		{
			SetTouchPosition(0, at);
			Press(Key.Mouse0, true);
			Press(Key.Touch0, true);
		}

		private void FingerUp()
		{
			Press(Key.Mouse0, false);
			Press(Key.Touch0, false);
		}

		private void Press(Key key, bool press)
		{
			if (press ? down.Add(key) : down.Remove(key)) {
				(press ? pressedThisFrame : releasedThisFrame).Add(key);
			}
		}

		public void TypeText(string text)
		{
			lock (pending) {
				pendingText += text;
			}
		}

		internal void BeginFrame()
		{
			pressedThisFrame.Clear();
			releasedThisFrame.Clear();
			consumed.Clear();
			foreach (var k in releaseNextFrame) {
				if (down.Remove(k)) {
					releasedThisFrame.Add(k);
				}
			}
			releaseNextFrame.Clear();
			lock (pending) {
				var handled = new HashSet<Key>();
				var rest = new List<(Key, bool)>();
				foreach (var (key, press) in pending) {
					if (handled.Contains(key)) {
						rest.Add((key, press));
						continue;
					}
					handled.Add(key);
					if (press) {
						if (down.Add(key)) {
							pressedThisFrame.Add(key);
						}
					} else if (pressedThisFrame.Contains(key)) {
						releaseNextFrame.Add(key);
					} else if (down.Remove(key)) {
						releasedThisFrame.Add(key);
					}
				}
				pending.Clear();
				pending.AddRange(rest);
				TextInput = pendingText;
				pendingText = string.Empty;
				if (strokes.Count > 0) {
					strokes.Dequeue()();
				}
			}
		}

		/// <summary>
		/// Between two updates of one frame: what was pressed, released or typed has been seen.
		/// </summary>
		internal void EndUpdate()
		{
			pressedThisFrame.Clear();
			releasedThisFrame.Clear();
			TextInput = string.Empty;
		}

		public bool IsKeyPressed(Key key) => down.Contains(key) && !consumed.Contains(key);
		public bool WasKeyPressed(Key key) => pressedThisFrame.Contains(key) && !consumed.Contains(key);
		public bool WasKeyReleased(Key key) => releasedThisFrame.Contains(key) && !consumed.Contains(key);
		public bool WasKeyRepeated(Key key) => WasKeyPressed(key);
		public void ConsumeKey(Key key) => consumed.Add(key);

		public bool IsMousePressed(int button = 0) => IsKeyPressed(Key.Mouse0 + button);
		public bool WasMousePressed(int button = 0) => WasKeyPressed(Key.Mouse0 + button);
		public bool WasMouseReleased(int button = 0) => WasKeyReleased(Key.Mouse0 + button);
		public bool IsTouching(int index) => IsKeyPressed(Key.Touch0 + index);
		public bool WasTouchBegan(int index) => WasKeyPressed(Key.Touch0 + index);
		public bool WasTouchEnded(int index) => WasKeyReleased(Key.Touch0 + index);
		public Vector2 GetTouchPosition(int index) => touchPositions[index];

		public void SetTouchPosition(int index, Vector2 position)
		{
			touchPositions[index] = position;
			if (index == 0) {
				MousePosition = position;
			}
		}

		public class InputSimulator
		{
			private readonly WindowInput input;

			public InputSimulator(WindowInput input)
			{
				this.input = input;
			}

			public void SetKeyState(Key key, bool value) => input.SetKeyState(key, value);
			public void SetMousePosition(Vector2 position) => input.MousePosition = position;

			public void OnBetweenFrames(float delta) => input.EndUpdate();
		}
	}

	/// <summary>
	/// Input seen from a widget: answers only while the widget is inside the current input scope.
	/// </summary>
	public class WidgetInput
	{
		private static readonly List<Widget> scopeStack = new List<Widget>();

		public static List<Widget> InputScopeStack => scopeStack;

		private readonly Widget widget;


		public bool AcceptMouseBeyondWidget { get; set; }
		public bool AcceptMouseThroughDescendants { get; set; }

		public WidgetInput(Widget widget)
		{
			this.widget = widget;
		}

		private static WindowInput WindowInput => Window.Current?.Input;

		public Vector2 MousePosition => WindowInput?.MousePosition ?? Vector2.Zero;
		public Vector2 LocalMousePosition => widget.LocalToWorldTransform.CalcInversed().TransformVector(MousePosition);

		public static bool IsInScope(Widget w)
		{
			if (scopeStack.Count == 0) {
				return true;
			}
			var top = scopeStack[scopeStack.Count - 1];
			return w == top || w.DescendantOf(top);
		}

		public bool IsAcceptingKey(Key key) => IsInScope(widget);

		public void RestrictScope()
		{
			scopeStack.Remove(widget);
			scopeStack.Add(widget);
		}

		public void DerestrictScope()
		{
			scopeStack.Remove(widget);
		}

		public bool IsKeyPressed(Key key) => IsAcceptingKey(key) && (WindowInput?.IsKeyPressed(key) ?? false);
		public bool WasKeyPressed(Key key) => IsAcceptingKey(key) && (WindowInput?.WasKeyPressed(key) ?? false);
		public bool WasKeyReleased(Key key) => IsAcceptingKey(key) && (WindowInput?.WasKeyReleased(key) ?? false);
		public bool IsMousePressed(int button = 0) => IsKeyPressed(Key.Mouse0 + button);
		public bool WasMousePressed(int button = 0) => WasKeyPressed(Key.Mouse0 + button);
		public bool WasMouseReleased(int button = 0) => WasKeyReleased(Key.Mouse0 + button);
		public bool IsTouching(int index) => IsKeyPressed(Key.Touch0 + index);
		public bool WasTouchBegan(int index) => WasKeyPressed(Key.Touch0 + index);
		public Vector2 GetTouchPosition(int index) => WindowInput?.GetTouchPosition(index) ?? Vector2.Zero;
		public void ConsumeKey(Key key) => WindowInput?.ConsumeKey(key);
		public void CaptureMouse() { }
		public void ReleaseMouse() { }
	}

	public abstract class Gesture
	{
		public Widget Owner { get; internal set; }

		internal abstract void OnTap(long frame);

		internal Gesture CloneFor()
		{
			var clone = (Gesture)MemberwiseClone();
			clone.Owner = null;
			return clone;
		}
	}

	public class GestureList : List<Gesture>
	{
		private readonly Widget owner;

		public GestureList(Widget owner)
		{
			this.owner = owner;
		}

		public new void Add(Gesture gesture)
		{
			gesture.Owner = owner;
			base.Add(gesture);
		}

		internal void Recognize(long frame)
		{
			foreach (var g in ToArray()) {
				g.OnTap(frame);
			}
		}
	}

	public class ClickGesture : Gesture
	{
		private long recognizedFrame = -1;

		public int ButtonIndex { get; }
		public event Action Began;
		public event Action Canceled;
		public event Action Recognized;

		public ClickGesture(int buttonIndex = 0, Action onRecognized = null)
		{
			ButtonIndex = buttonIndex;
			if (onRecognized != null) {
				Recognized += onRecognized;
			}
		}

		public ClickGesture(Action onRecognized) : this(0, onRecognized)
		{
		}

		public bool WasRecognized() => recognizedFrame == Application.FrameIndex;
		public bool WasBegan() => WasRecognized();
		public bool WasCanceled() => false;

		internal override void OnTap(long frame)
		{
			recognizedFrame = frame;
			Began?.Invoke();
			Recognized?.Invoke();
		}
	}

	public class DoubleClickGesture : ClickGesture
	{
		public DoubleClickGesture(int buttonIndex = 0, Action onRecognized = null) : base(buttonIndex, onRecognized) { }
		public DoubleClickGesture(Action onRecognized) : base(0, onRecognized) { }
	}

	public class LongTapGesture : ClickGesture
	{
		public LongTapGesture(int buttonIndex = 0, Action onRecognized = null) : base(buttonIndex, onRecognized) { }
		public LongTapGesture(Action onRecognized) : base(0, onRecognized) { }
	}

	/// <summary>
	/// A drag, recognized from what the host feeds through <see cref="WindowInput.Drag"/>: a finger goes
	/// down, moves once and lifts, one frame each.
	/// </summary>
	public class DragGesture : Gesture
	{
		private long beganFrame = -1;
		private long recognizedFrame = -1;
		private long endedFrame = -1;
		private bool dragging;

		public int ButtonIndex { get; }
		public DragDirection Direction { get; }
		public Vector2 MousePressPosition { get; private set; }
		public Vector2 MousePosition { get; private set; }
		public Vector2 TotalDragDistance => MousePosition - MousePressPosition;
		public event Action Began;
		public event Action Recognized;
		public event Action Changed;
		public event Action Ended;

		public DragGesture(int buttonIndex = 0, DragDirection direction = DragDirection.Any, bool simultaneousRecognitionAllowed = false, float dragThreshold = 5f)
		{
			ButtonIndex = buttonIndex;
			Direction = direction;
		}

		internal void Begin(Vector2 position)
		{
			MousePressPosition = MousePosition = position;
			beganFrame = Application.FrameIndex;
			Began?.Invoke();
		}

		internal void Move(Vector2 position)
		{
			var along = position - MousePressPosition;
			MousePosition = MousePressPosition + (Direction == DragDirection.Horizontal ? new Vector2(along.X, 0) : Direction == DragDirection.Vertical ? new Vector2(0, along.Y) : along);
			recognizedFrame = Application.FrameIndex;
			dragging = true;
			Recognized?.Invoke();
			Changed?.Invoke();
		}

		internal void End()
		{
			endedFrame = Application.FrameIndex;
			dragging = false;
			Ended?.Invoke();
		}

		public bool WasBegan() => beganFrame == Application.FrameIndex;
		public bool WasRecognized() => recognizedFrame == Application.FrameIndex;
		public bool IsRecognizing() => dragging;
		public bool IsChanging() => WasChanged();
		public bool WasChanged() => recognizedFrame == Application.FrameIndex;
		public bool WasEnded() => endedFrame == Application.FrameIndex;

		internal override void OnTap(long frame)
		{
		}
	}

	public class PinchGesture : Gesture
	{
		public event Action Recognized;

		internal override void OnTap(long frame)
		{
		}
	}
}
