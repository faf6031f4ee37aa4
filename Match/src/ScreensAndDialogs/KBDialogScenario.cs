/*
 * Holds an ordered, Yuzu-serialized list of dialog cues. Each cue carries a character, a screen
 * side, text, a skip flag and an optional handler that takes a widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Yuzu;

namespace Match.ScreensAndDialogs
{
	public class KBDialogScenario
	{
		[YuzuMember]
		public List<Cue> Cues;

		public KBDialogScenario(params Cue[] cues)
		{
			// Copies the params array into a new list, so later changes to the list do not touch
			// the caller's array.
			Cues = cues.ToList();
		}

		public KBDialogScenario()
		{
			Cues = new List<Cue>();
		}

		public class Cue
		{
			public readonly Character Character;
			public readonly Side Side;
			public readonly string Text;
			public bool Skip;
			public Action<Widget> ShowHandler;

			public Cue(Character character, Side side, string text, bool skip = false, Action<Widget> showHandler = null)
			{
				Character = character;
				Side = side;
				Text = text;
				Skip = skip;
				ShowHandler = showHandler;
			}

			/// <summary>
			/// Leaves every field at its default, with null text and a null handler.
			/// </summary>
			public Cue()
			{
			}
		}
	}
}
