using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;
using SpaceRanger;
using Yuzu;
using RainbowDash;
using Match.Source;
using Match.Tutorial;
using Match.ScreensAndDialogs.GameScreen;

namespace Match
{
	public class Dialog : IDisposable
	{
		[Yuzu.YuzuAllowReadingFromAncestor]
		public class DialogFrame : Frame
		{
			/// <summary>
			/// widget will be hidden if set to true
			/// </summary>
			public bool Hidden
			{
				get => hidden;
				set {
					hidden = value;
					UpdateVisibility();
				}
			}
			
			/// <summary>
			/// widget will be hidden in the background if set to true
			/// </summary>
			public bool HiddenOnBackground
			{
				get => hiddenOnBackground;
				set {
					hiddenOnBackground = value;
					UpdateVisibility();
				}
			}

			/// <summary>
			/// widget updating will freezed if set to true
			/// </summary>
			public bool IsSkipUpdate { get; set; }
			
			/// <summary>
			/// Determines whether the window update should be skipped on background.
			/// If there are several active windows, then each must have a flag set.
			/// If draw on background also skipped, widget will not be shown.
			/// </summary>
			public bool IsSkipUpdateOnBackground { get; set; }

			private bool isUpdating;
			private bool isDisposed;
			private bool shouldDisposeAfterUpdate;
			private bool hidden;
			private bool hiddenOnBackground;

			public DialogFrame()
			{
			}

			public DialogFrame(string path) : base(path)
			{
			}

			public override void Update(float delta)
			{
				if (isDisposed) {
					return;
				}

				if (!IsSkipUpdate && !IsSkipUpdateOnBackground) {
					isUpdating = true;
					base.Update(delta);
					isUpdating = false;
				}
				if (shouldDisposeAfterUpdate) {
					Dispose();
				}
			}

			public override void AddToRenderChain(RenderChain chain)
			{
				if (!GloballyVisible || ClipChildren == ClipMethod.NoRender || !ClipRegionTest(chain.ClipRegion))
					return;

				// Render targets and scissor or stencil clipping need the base ordering, so the
				// layer merge is skipped for them.
				if (RenderTarget != RenderTarget.None || ClipChildren == ClipMethod.ScissorTest || ClipChildren == ClipMethod.StencilTest) {
					base.AddToRenderChain(chain);
					return;
				}

				var layerIndex = -1;
				// Remembers how many items the dialog's own layer held before its children were
				// added, so that later layers can be spliced back in at that spot.
				if (Layer > 0) {
					var saveLayer = chain.CurrentLayer;
					chain.CurrentLayer = Layer;
					layerIndex = chain.Layers[Layer].Count;
					chain.CurrentLayer = saveLayer;
				}

				AddSelfAndChildrenToRenderChain(chain, Layer);

				{
					if (layerIndex >= 0) {
						var l1 = chain.Layers[Layer];
						// Moves the contents of layers 1 to 13 into the dialog's own layer at the
						// saved index, so children drawn on those layers stay inside this dialog
						// and are not drawn above dialogs added later.
						for (var i = 1; i < 14; ++i) {
							var l2 = chain.Layers[i];
							if (l2 != null && l2.Count > 0) {
								l1.InsertRange(layerIndex, l2);
								l2.Clear();
							}
						}
					}
				}
			}

			private void UpdateVisibility()
			{
				RenderChainBuilder = Hidden || HiddenOnBackground ? null : this;
			}

			/// <summary>
			/// Delayed disposing the widget after returning to the update. To completely dispose root widget of dialog hide the dialog first and then dispose it.
			/// </summary>
			public override void Dispose()
			{
				if (isDisposed) {
					return;
				}

				// Disposing while inside base.Update would tear down nodes still being iterated.
				// It is deferred until Update returns instead.
				if (isUpdating) {
					shouldDisposeAfterUpdate = true;
					return;
				}
				base.Dispose();
				isDisposed = true;
			}
		}

		public static readonly List<Dialog> VisibleDialogs = new List<Dialog>();

		public DialogFrame Root;

		/// <summary>
		/// Invoked after the dialog animation is played. If dialog does not have animation, invoked after dialog instantiation.
		/// </summary>
		public System.Action OnAfterShow;

		/// <summary>
		/// Equals to the closure window currently showed
		/// </summary>
		public static Dialog Top => VisibleDialogs.Count > 0 ? VisibleDialogs.Last() : null;

		public bool IsShown { get; private set; }
		public bool IsClosed { get; private set; }

		private bool isNotifiedAboutForeground;

		/// <summary>
		/// Gets or sets the layer of root widget of the dialog.
		/// </summary>
		public int RootLayer
		{
			get => Root.Layer;
			set => Root.Layer = value;
		}

		/// <summary>
		/// Invoked after dialog was closed but before the animation played
		/// </summary>
		public System.Action Closed;

		/// <summary>
		/// Invoked after hide animation finished
		/// </summary>
		public System.Action Hidden;

		protected static WindowInput Input => The.Window.Input;
		protected static Vector2 MousePosition => The.Window.Input.MousePosition;

		public Orientation ForcedOrientation { get; set; }

		private List<Widget> uiWidgets;

		protected const float notchOffsetLandscapeLeftRight = 73;
		protected const float notchOffsetLandscapeBottom = 40;
		protected const float notchOffsetPortraitTop = 73;
		protected const float notchOffsetPortraitBottom = 73;

		private bool HandleAndroidBackButtonForTopDialog()
		{
			return IsTopDialog() && HandleAndroidBackButton();
		}

		protected virtual bool HandleAndroidBackButton()
		{
			return true;
		}

		protected virtual bool DisableBackgroundRendering => true;
		protected virtual bool DisableBackgroundUpdating => true;
		protected virtual bool EnableViewCulling => false;

		public Dialog()
		{
		}

		public Dialog(DialogFrame windowProto, string animation = "Show", Layer layer = Layer.Dialog) : this()
		{
			LoadFromProto(windowProto, layer);

			Show(animation);
		}

		public Dialog(string scenePath, string animation = "Show", Layer layer = Layer.Dialog) : this()
		{
			LoadFromFile(scenePath, layer);

			Show(animation);
		}

		public Dialog(AsyncAsset asyncAsset, string animation = "Show", Layer layer = Layer.Dialog) : this()
		{
			LoadFromAsyncAsset(asyncAsset, layer);

			Show(animation);
		}

		public static IEnumerator<object> LiftDialogTask(Widget floatingWidget, Widget activeWidget, float extraOffset)
		{
			var initialY = floatingWidget.Y;
			try {
				while (true) {
					if (Widget.Focused != null) {
						// reset to initial position first to correctly account
						// for possibly changed sizes of widgets
						floatingWidget.Y = initialY;
						var offset = CalcOnscreenKeyboardLiftAmount(activeWidget, extraOffset);
						floatingWidget.Y -= offset;
					} else {
						floatingWidget.Y = initialY;
					}
					yield return null;
				}
			} finally {
				floatingWidget.Y = initialY;
			}
		}

		public virtual void FillDebugMenuItems(Menu menu)
		{
		}

		protected void LoadFromProto(DialogFrame windowProto, Layer layer)
		{
			Root = windowProto.Clone<DialogFrame>();
			SetupFrame(windowProto.Id, layer);
		}

		protected void LoadFromFile(string scenePath, Layer layer)
		{
			Root = Node.CreateFromAssetBundle<DialogFrame>(scenePath, new DialogFrame());
			SetupFrame(scenePath, layer);
		}

		protected void LoadFromAsyncAsset(AsyncAsset asset, Layer layer)
		{
			Root = (DialogFrame)asset.Instance;
			SetupFrame(asset.Path, layer);
		}

		private void SetupFrame(string sceneId, Layer layer)
		{
			foreach (var w in Root.Descendants.OfType<Widget>()) {
				if (w.Components.Count > 0) {
					var c = w.Components.Get<AdjustedUiComponent>();
					if (c != null) {
						c.SaveTransform(w);
						if (uiWidgets == null) {
							uiWidgets = new List<Widget>();
						}
						uiWidgets.Add(w);
					}

				}
			}
			AdjustedUiComponent.SaveWidgetTransform(Root);
			Root.Layer = (int)layer;
			Root.Tag = "$Dialog_" + Path.GetFileName(sceneId);
			// A zero-length update lays out the freshly loaded tree before localization and text
			// processors run on it.
			Root.Update(0);
			ApplyLocalization();
			ApplyTextProcessors();
		}

		private void ApplyTextProcessors()
		{
			foreach (var n in Root.Descendants) {
				if (n is IText t) {
					if (t is RichText) {
						t.TextProcessor += Text_RichTextProcessor;
					} else {
						t.TextProcessor += Text_SimpleTextProcessor;
					}
				}
			}
		}

		private static void Text_SimpleTextProcessor(ref string text, Widget w)
		{
			if (text != null && text.Contains("{player_name}")) {
				text = text.Replace("{player_name}", The.Progress.PlayerName);
			}
		}

		private static void Text_RichTextProcessor(ref string text, Widget w)
		{
			if (text != null && text.Contains("{player_name}")) {
				text = text.Replace("{player_name}", RichText.Escape(The.Progress.PlayerName));
			}
		}

		protected void Show(string animation = "Show")
		{
			var oldTopDialog = VisibleDialogs.Count > 0 ? VisibleDialogs[VisibleDialogs.Count - 1] : null;
			// Finds the last dialog whose layer is not above this one, so the list stays sorted by
			// layer and equal layers keep opening order. With layers [10, 10, 20] and this at 10,
			// the index is 1 and this goes in at 2, below the layer-20 dialog.
			int previousDialogIndex = VisibleDialogs.FindLastIndex(dialogFrame => dialogFrame.RootLayer <= RootLayer);
			// NOTE:: we can get an exception LastIndexOf' cannot be greater than the number of elements in the list.
			// so we search the index of previous dialog and use 'Insert' method
			VisibleDialogs.Insert(previousDialogIndex + 1, this);

			Root.PushToNode(The.World);
			Root.Size = The.World.Size;

			if (RootLayer != (int)Layer.DebugMenu) {
				Root.Input.RestrictScope();
			}
			if (animation != null && Root.TryRunAnimation(animation)) {
				Root.AnimationStopped += AfterShow;
			} else {
				Root.Tasks.Add(AfterShowHelper());
			}
			The.Application.AndroidBackButtonPressed += HandleAndroidBackButtonForTopDialog;
			The.Application.OrientationChanged += OnOrientationChanged;
			OnOrientationChanged();
			Root.SetFocus();

			// This should be after setting dialogs' activity
			if (VisibleDialogs.Count > 0 && VisibleDialogs[VisibleDialogs.Count - 1] == this) {
				TryRiseOnMovedToForeground();
			}

			// The old top dialog is sent to the background only if something now sits above it in
			// the list.
			if (!(VisibleDialogs.Count > 0 && VisibleDialogs[VisibleDialogs.Count - 1] == oldTopDialog)) {
				oldTopDialog?.TryRiseOnMovedToBackground();
			}
		}

		private static bool IsDialog(Frame frame)
		{
			return frame?.Tag != null && frame.Tag.StartsWith("$Dialog_");
		}

		public bool IsTopDialog()
		{
			int r = RootLayer;
			bool top = false;
			for (int i = 0; i < VisibleDialogs.Count; i++) {
				if (VisibleDialogs[i] == this) {
					top = true;
				} else if ((!top && VisibleDialogs[i].RootLayer > r) || (top && VisibleDialogs[i].RootLayer >= r)) {
					return false;
				}
			}
			return top;
		}

		public static void CalcNumberOfDialogs(out int total, out int visible)
		{
			total = 0;
			visible = 0;
			foreach (var n in The.World.Nodes) {
				var f = n as Frame;
				if (IsDialog(f)) {
					total++;
					if (f.GloballyVisible) {
						visible++;
					}
				}
			}
		}

		public static IEnumerable<string> GetDialogNames()
		{
			foreach (var n in The.World.Nodes) {
				var f = n as Frame;
				if (IsDialog(f)) {
					yield return f.Tag.Replace("$Dialog_", "");
				}
			}
		}

		protected bool WasCheatsHotSpotClicked()
		{
			return
				Globals.CheatsEnabled &&
				(Root.Input.WasKeyPressed(Key.F1) || Root.Input.WasKeyPressed(Key.Touch3));
		}

		protected virtual void OnOrientationChanged()
		{
			bool portrait = ForcedOrientation == Orientation.Auto
										? The.Application.IsPortraitOrientation
										: ForcedOrientation == Orientation.Portrait;
			bool isGameScreen = this is GameScreen;

			ApplyOrientationAnimations(Root, portrait, uiWidgets, isGameScreen);
		}

		public static void ApplyOrientationAnimations(
			Widget root, bool isPortrait = true, List<Widget> uiWidgets = null, bool isGameScreen = false)
		{
			string animation16x10 = null, iPhoneXAnimation = null,
				iPadAnimation = null, notchAnimation = null, tabletAnimation = null;
			string defaultObsoleteAnimation = "@Portrait", defaultAnimation = "@Normal";
			bool isIPhoneX = isGameScreen && The.Application.IsWindowExtraWide;

			void ApplyOrientationAnimation(Node node)
			{
				foreach (var animation in node.Animations) {
					// The checks run in priority order, notch first. Each node runs only the first
					// variant it has, falling back to "@Normal" and then "@Portrait".
					if (notchAnimation != null && animation.TryRun(notchAnimation, 0)) { }
					else if (animation16x10 != null && animation.TryRun(animation16x10, 0)) { }
					else if (iPhoneXAnimation != null && animation.TryRun(iPhoneXAnimation, 0)) { }
					else if (tabletAnimation != null && animation.TryRun(tabletAnimation, 0)) { }
					else if (iPadAnimation != null && animation.TryRun(iPadAnimation, 0)) { }
					else if (animation.TryRun(defaultAnimation, 0)) { }
					else animation.TryRun(defaultObsoleteAnimation, 0);
				}
			}

			if (Application.Instance.IsWindowSize16x10) {
				animation16x10 = isPortrait ? "@16x10Portrait" : "@16x10Landscape";
			}
			if (Toolbox.IsIPhoneX() || isIPhoneX) {
				iPhoneXAnimation = isPortrait ? "@iPhoneXPortrait" : "@iPhoneXLandscape";
			}
			if (The.Application.IsWindowSize4x3) {
				iPadAnimation = isPortrait ? "@iPadPortrait" : "@iPadLandscape";
			}
			if (Toolbox.HasNotch() || isIPhoneX) {
				notchAnimation = "@Notch";
			}
			// The game screen gets the tablet variant only on a 4:3 window.
			if (!isGameScreen || The.Application.IsWindowSize4x3) {
				if (Toolbox.IsTablet()) {
					tabletAnimation = "@Tablet";
				}
			}

			ApplyOrientationAnimation(root);
			foreach (var node in root.DescendantsOf<Node>()) {
				ApplyOrientationAnimation(node);
			}

			if (uiWidgets != null) {
				foreach (Widget w in uiWidgets) {
					AdjustInterfaceSize(root, w);
				}
			}
		}

		public static void AdjustInterfaceSize(Widget root, Widget w)
		{
			var rootAdjusted = root.Components.Get<AdjustedUiComponent>();
			var adjusted = w.Components.Get<AdjustedUiComponent>();
			float notchOffset = 0;
			Vector2 scaleModifier = Vector2.Zero, offsetModifier = Vector2.Zero;
			if (adjusted.Behavior != AdjustedUiComponent.AvoidingBehavior.None) {
				if (Toolbox.HasNotch()) {
					var displayCutout = ActivityDelegate.Instance.Activity?.Window.DecorView.RootWindowInsets.DisplayCutout;
					switch (adjusted.Direction) {
						case AdjustedUiComponent.OffsetDirection.Up:
							// Converts cutout pixels to widget units through half the pixel scale.
							// For example, an 88 px inset at PixelScale 2 gives 88 pixels divided
							// by 1.0, an offset of 88. Bottom offsets are negative, so ChangePosition
							// shifts up, and ChangeSize always grows by the absolute value.
							notchOffset = displayCutout.SafeInsetTop / (The.Window.PixelScale * 0.5f);
							break;
						case AdjustedUiComponent.OffsetDirection.Down:
							notchOffset = -displayCutout.SafeInsetBottom / (The.Window.PixelScale * 0.5f);
							break;
					}
				}
				switch (adjusted.Behavior) {
					case AdjustedUiComponent.AvoidingBehavior.ChangePosition:
						offsetModifier.Y = notchOffset;
						break;
					case AdjustedUiComponent.AvoidingBehavior.ChangeSize:
						scaleModifier.Y = Mathf.Abs(notchOffset);
						break;
					case AdjustedUiComponent.AvoidingBehavior.ChangeBothPositionAndSize:
						offsetModifier.Y = notchOffset;
						scaleModifier.Y = Mathf.Abs(notchOffset);
						break;
				}
			}
			var oldSize = root.Size;
			// Sizes and positions are computed against the saved root size, and the current size
			// is restored at the end.
			root.Size = rootAdjusted.Size;
			// When the parent is past frame 0, the saved animator value at the current time is
			// used instead of the static saved size, so the widget does not jump mid-animation.
			w.Size = (w.Parent.AnimationFrame != 0 && adjusted.SizeAnimator != null ? adjusted.SizeAnimator.CalcValue(w.Parent.AnimationTime) : adjusted.Size) + scaleModifier;
			w.Position = (w.Parent.AnimationFrame != 0 && adjusted.PositionAnimator != null ? adjusted.PositionAnimator.CalcValue(w.Parent.AnimationTime) : adjusted.Position) + offsetModifier;

			if (adjusted.SizeAnimator != null) {
				// The animator keys are rebuilt from the saved keys every time, so repeated
				// orientation changes do not add the offset more than once.
				var animator = w.Animators["Size"] as Vector2Animator;
				animator.Clear();
				foreach (var key in adjusted.SizeAnimator.ReadonlyKeys) {
					animator.Keys.Add(key.Frame, key.Value + scaleModifier, key.Function);
				}
				animator.ResetCache();
			}

			if (adjusted.PositionAnimator != null) {
				var animator = w.Animators["Position"] as Vector2Animator;
				animator.Clear();
				foreach (var key in adjusted.PositionAnimator.ReadonlyKeys) {
					animator.Keys.Add(key.Frame, key.Value + offsetModifier, key.Function);
				}
				animator.ResetCache();
			}

			root.Size = oldSize;
		}

		protected void ApplyLocalization()
		{
			// Falls back to "@EN" when no language is set. Each animation runs "@Default" when it
			// has no variant for the language.
			var animationName = String.IsNullOrEmpty(The.Application.CurrentLanguage) ? "@EN" : "@" + The.Application.CurrentLanguage;

			void ApplyLocalizationAnimation(Node node)
			{
				foreach (var animation in node.Animations) {
					if (!animation.TryRun(animationName, 0)) {
						animation.TryRun("@Default", 0);
					}
				}
			}

			ApplyLocalizationAnimation(Root);
			foreach (var node in Root.DescendantsOf<Node>()) {
				ApplyLocalizationAnimation(node);
			}
		}

		protected virtual void Hide(string markerId = "Hide", string animationId = null)
		{
			// Repeated Hide or Close calls do nothing after the first.
			if (IsClosed) {
				return;
			}

			IsClosed = true;
			// The previous top is captured before removal, so only the dialog that was directly
			// below gets a foreground notice.
			var isTop = VisibleDialogs.Count > 0 && VisibleDialogs.Last() == this;
			var prevTopDialog = isTop && VisibleDialogs.Count > 1 ? VisibleDialogs[VisibleDialogs.Count - 2] : null;
			VisibleDialogs.Remove(this);
			SetDialogsActivity();

			The.Application.AndroidBackButtonPressed -= HandleAndroidBackButtonForTopDialog;
			The.Application.OrientationChanged -= OnOrientationChanged;

			Action hide = () => {
				Hidden?.Invoke();
				Root.UnlinkAndDispose();
			};
			if (markerId != null && Root.TryRunAnimation(markerId, animationId)) {
				Root.AnimationStopped += hide;
			} else {
				hide();
			}

			if (RootLayer != (int)Layer.DebugMenu) {
				Root.Input.DerestrictScope();
			}
			if (VisibleDialogs.Count > 0) {
				var d = VisibleDialogs[VisibleDialogs.Count - 1];
				d.Root.SetFocus();
				if (prevTopDialog == d) {
					d.TryRiseOnMovedToForeground();
				}
			}
			// This should be after setting dialogs' activity
			if (isTop && (VisibleDialogs.Count <= 0 || VisibleDialogs[VisibleDialogs.Count - 1] != this)) {
				TryRiseOnMovedToBackground();
			}
		}

		private IEnumerator<object> AfterShowHelper()
		{
			yield return null;
			AfterShow();
		}

		protected virtual void AfterShow()
		{
			IsShown = true;
			SetDialogsActivity();
			OnAfterShow.SafeInvoke();
		}

		public virtual void Close()
		{
			Closed?.Invoke();
			Hide();
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Returns enumerator so yield can wait while dialog will disappear. To be used in game screen tasks.
		/// </summary>
		/// <returns>The for disappear.</returns>
		public IEnumerator<object> WaitForDisappear()
		{
			while (Root.Parent != null) {
				yield return null;
			}
			// wait another frame so e.g. all objects will be actually destroyed
			yield return null;
		}

		/// <summary>
		/// Returns enumerator so yield can wait until dialog will be closed. To be used in game screen tasks.
		/// Warning: this method will wait even if dialog will be closed before it is added to scene.
		/// Use WaitForDisappear if needed.
		/// </summary>
		/// <returns>The for disappear.</returns>
		public IEnumerator<object> WaitForClosed()
		{
			while (!IsClosed) {
				yield return null;
			}
		}

		/// <param name="layer">Layer.</param>
		public void BringToLayer(int layer)
		{
			Root.Layer = layer;
			Root.Input.DerestrictScope();
			Root.Input.RestrictScope();
		}

		public void InsertAfter(Dialog other)
		{
			if (other.Root.Parent != null) {
				Root.InsertAfter(other.Root);
			}
		}

		public void InsertBefore(Dialog other)
		{
			if (other.Root.Parent != null) {
				Root.InsertBefore(other.Root);
			}
		}

		public virtual TutorialDialog NewTutorialDialog(TutorialData td, Func<Lime.IntVector2, Lime.Vector2> boardCellPosFunc = null)
		{
			var dialogLayer = RootLayer < (int)Layer.TutorialPlus1 ? Layer.TutorialPlus1 : Layer.TutorialPlus2;
			return new TutorialDialog(td, dialogLayer, boardCellPosFunc);
		}

		/// <summary>
		/// Calculates by how much vertical amount a widget should be shifted up
		/// so that it gets visible when the on-screen keyboard is opened
		/// `extraOffset` parameter allows adjustment to this amount, based on the
		/// difference between widget's and its parent's size
		/// </summary>
		static float CalcOnscreenKeyboardLiftAmount(Widget widget, float extraOffset)
		{
			var worldScale = Source.ResolutionWorldCoordinator.Instance.WorldScale;
			// Window.Current.ClientSize is in actual coordinates,
			// while widglet's position property is measured in DIP,
			// thus we need to convert the height
			var vh = (Window.Current.ClientSize.Y - Lime.Application.SoftKeyboard.Height) / worldScale;
			// the same correction here
			var wb = widget.CalcAABBInWindowSpace().Bottom / worldScale;
			// Never negative: a widget already above the keyboard is not moved.
			var liftAmount = Math.Max(0, wb + extraOffset - vh);
			return liftAmount;
		}

		protected IEnumerator<object> AfterAnimationOrTap(Widget animation, System.Action callback)
		{
			Root.HitTestTarget = true;
			while (true) {
				if (animation.IsStopped || Root.WasClicked()) {
					callback?.Invoke();
					break;
				}
				yield return null;
			}
		}

		public static IEnumerator<object> WaitClickTask(Widget root, float? orTime = null)
		{
			while (true) {
				if (root.Input.WasKeyPressed(Key.Touch0)) {
					break;
				}
				if (orTime != null) {
					// The timeout is counted down by frame delta, so a click or the time running
					// out ends the wait, followed by one extra frame.
					orTime -= Task.Current.Delta;
					if (orTime < 0) {
						break;
					}
				}
				yield return null;
			}
			yield return null;
		}

		private void TryRiseOnMovedToForeground()
		{
			if (isNotifiedAboutForeground) {
				return;
			}
			isNotifiedAboutForeground = true;
			OnMovedToForeground();
		}

		private void TryRiseOnMovedToBackground()
		{
			if (!isNotifiedAboutForeground) {
				return;
			}
			isNotifiedAboutForeground = false;
			OnMovedToBackground();
		}

		protected virtual void OnMovedToForeground()
		{
		}

		protected virtual void OnMovedToBackground()
		{
		}

		private static void SetDialogsActivity()
		{
			Widget.EnableViewCulling = false;
			bool disableRender = false;
			bool disableUpdate = false;
			// Walks from top to bottom: each shown, open dialog hides or freezes everything below
			// it when its DisableBackground flags are set. Dialogs still animating in or already
			// closing never hide those beneath them.
			for (int i = VisibleDialogs.Count - 1; i >= 0; i--) {
				var d = VisibleDialogs[i];
				// to prevent flashing top dialogs that are being hidden but still in VisibleDialogs list
				if (!d.IsShown || d.IsClosed) {
					d.Root.HiddenOnBackground = false;
					d.Root.IsSkipUpdateOnBackground = false;
				} else {
					d.Root.HiddenOnBackground = disableRender;
					d.Root.IsSkipUpdateOnBackground = disableUpdate;
					disableRender |= d.DisableBackgroundRendering;
					disableUpdate |= d.DisableBackgroundUpdating;
				}
				if (d.Root.Hidden || d.Root.HiddenOnBackground) {
					continue;
				}
				Widget.EnableViewCulling |= d.EnableViewCulling;
			}
		}

		public enum Orientation
		{
			Auto = 0,
			Landscape,
			Portrait
		}
	}
}
