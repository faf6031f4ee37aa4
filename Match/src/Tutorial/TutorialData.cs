using System;
using Lime;
using System.Collections.Generic;

namespace Match.Tutorial
{
	public class TutorialData
	{
		public string Text;
		public Highlight Highlight;
		public Accent Accent;

		/// <summary>
		/// If null - full board will be highlighted. Or cut out using BoardCellsMask.
		/// </summary>
		public Func<ICollection<IntVector2>> BoardCellsMaskFunc;

		/// <summary>
		/// Center of highlight. Automatically adjusted to fit the bounds.
		/// </summary>
		public Func<Vector2> HighlightPositionFunc;

		/// <summary>
		/// Scale of accent. Automatically adjusted to fit the bounds.
		/// </summary>
		public Func<Vector2> AccentScaleFunc;

		public Func<List<Vector2>> CustomHighlightPositionsFunc;
		
		public Func<float> CustomHighlightPositionsScaleFunc;
	
		/// <summary>
		/// Widget for highlight with custom shapes.
		/// </summary>
		public string CustomHighlightShapeWidgetName;
		
		/// <summary>
		/// Setups widget for highlighting. In(1) added to scene list, In(2) can be drawn with shader.
		/// </summary>
		public Action<List<Widget>, List<Widget>> CustomHighlightSetupWidgets;

		public Action UnlockHandler;

		/// <summary>
		/// Position of bubble will be centered between screen. 
		/// </summary>
		public bool IsCentered;

		public bool HideCloseButton;

		/// <summary>
		/// Null means no preferred angle; each value is optional and set independently.
		/// </summary>
		public float? PreferedHightlightAngle;
		public float? PreferedHightlightAnglePortrait;

		public enum PositionMode
		{
			Automatic,
			AutomaticPreferHorizontal,
			Top,
			Bottom,
			TopCenter,
			BottomCenter
		}

		public PositionMode Position;

		public bool Skippable;

		public bool HideHost;

		public Func<Widget, Vector2> BubbleWidgetOffsetFunc;
		
		public Func<Widget, Vector2> HighlightWidgetOffsetFunc;

		public bool HideGotItButton;
		
		/// <summary>
		/// This and HideGotItButton are separate flags, so both can be set at once.
		/// </summary>
		public bool ShowGotItButton;

		/// <summary>
		/// Defaults to true, so a step closes on its own unless a handler sets this to false.
		/// </summary>
		public bool AutoClose = true;

		/// <summary>
		/// Null means no layer is forced on the bubble.
		/// </summary>
		public Layer? BubbleLayer = null;

		public Widget PopupWidget;
		/// <summary>
		/// Holds several popups; the single-widget field above is separate.
		/// </summary>
		public IEnumerable<Widget> PopupWidgets;

		public bool DontUseBoardCellsMaskFuncForBubblePositioning;

		public bool DontUseHighlightPositionFuncForBubblePositioning;

		public PlayBoard Board;
	}

	/// <summary>
	/// Only methods can carry this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class TutorialHandler : Attribute
	{
		/// <summary>
		/// Set only by the constructor, or by a subclass through the protected setter.
		/// </summary>
		public TutorialType TutorialType { get; protected set; }

		public TutorialHandler(TutorialType tutorialType)
		{
			TutorialType = tutorialType;
		}
	}
}
