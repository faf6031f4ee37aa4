/*
 * Counts a number shown in a text widget from its old value to a new one over several frames,
 * driven by the widget's Updated event. Set chooses between Reset, which jumps at once, and
 * RollTo, which starts the count. Value changes to the new number straight away while the text
 * catches up. Optionally, the font shrinks to 80% at a threshold and a sound plays while the
 * number rises.
 */
using Lime;
using System;

namespace Match
{
	public class ScoreUpdater
	{
		private Widget textWidget;

		private int previousValue;

		private int targetValue;

		private int shrinkLimit;

		private float effectTime;

		private float effectDuration;

		private float initialFontSize;

		private readonly string valueUpSoundFile;

		private Sound valueUpSound;

		public System.Action ValueChanged;

		public bool Playing
		{
			get
			{
				// The count stops advancing while the widget is hidden. After Reset, previousValue
				// equals targetValue, so Playing is false.
				return effectTime < effectDuration && previousValue != targetValue && textWidget.GloballyVisible;
			}
		}

		public int Value
		{
			get;
			private set;
		}

		public Widget GetWidget()
		{
			return textWidget;
		}

		/// <summary>
		/// If not empty, a format string whose {0} receives the localized number.
		/// </summary>
		public string StyleFormat = "";

		public ScoreUpdater()
		{
		}

		/// <summary>
		/// shrinkLimit is kept only when an initial font size can be read, from SimpleText or from
		/// a RichText whose first node is a TextStyle. Otherwise it stays 0 and shrinking is off.
		/// </summary>
		public ScoreUpdater(Widget w, int shrinkLimit = 0, System.Action valueChanged = null, string valueUpSoundFile = null)
		{
			ValueChanged = valueChanged;
			textWidget = w;
			textWidget.Updated += Update;
			if (w is SimpleText)
			{
				initialFontSize = (w as SimpleText).FontHeight;
				this.shrinkLimit = shrinkLimit;
			}
			else if (w is RichText && w.Nodes.Count > 0 && w.Nodes[0] is TextStyle)
			{
				initialFontSize = (w.Nodes[0] as TextStyle).Size;
				this.shrinkLimit = shrinkLimit;
			}
			this.valueUpSoundFile = valueUpSoundFile;
		}

		public void Set(int value, bool immediate)
		{
			if (immediate)
			{
				Reset(value);
			}
			else
			{
				RollTo(value);
			}
		}

		public void Reset(int value)
		{
			Value = value;
			previousValue = value;
			targetValue = value;
			effectTime = 0f;
			effectDuration = 0f;
			ApplyValueToWidget(value);
		}

		public void RollTo(int value)
		{
			// Rolling to the current target does nothing. Otherwise the count starts from the old
			// target, not from the number currently on screen.
			if (value != targetValue)
			{
				Value = value;
				previousValue = targetValue;
				targetValue = value;
				effectTime = 0f;
				int num = NumericExtensions.Abs(targetValue - previousValue);
				// Takes 0.05 s per unit, up to 1 s: a change of 10 takes 0.5 s, and a change of 20
				// or more takes 1 s.
				effectDuration = ((num < 20) ? (num * 0.05f) : 1f);
			}
		}

		private void Update(float delta)
		{
			if (Playing)
			{
				effectTime += delta;
				if (effectTime >= effectDuration)
				{
					Reset(targetValue);
				}
				else
				{
					// For example, a quarter of the way from 0 to 100 shows 25. Fractions are
					// truncated.
					int value = (int)Mathf.Lerp(effectTime / effectDuration, previousValue, targetValue);
					ApplyValueToWidget(value);
				}
				if (previousValue < targetValue && valueUpSoundFile != null)
				{
					// A new sound starts only when the previous one has stopped, at a random speed
					// between 0.9 and 1.1.
					if (valueUpSound == null || valueUpSound.IsStopped)
					{
						float playbackSpeed = Mathf.RandomFloat(0.9f, 1.1f);
						valueUpSound = The.SoundManager.PlaySound(valueUpSoundFile, null, 0f, 50, playbackSpeed);
					}
				}
			}
		}

		private void ApplyValueToWidget(int value)
		{
			if (textWidget != null)
			{
				if (StyleFormat.Length > 0)
				{
					textWidget.Text = StringExtensions.Format(StyleFormat, value.Localize("N0"));
				}
				else
				{
					textWidget.Text = value.Localize("N0");
				}
				if (shrinkLimit > 0)
				{
					// At or above shrinkLimit the font drops to 80%; for example, with a limit of
					// 1000, 999 keeps the full size.
					float num = (value < shrinkLimit) ? initialFontSize : (initialFontSize * 0.8f);
					if (textWidget is SimpleText)
					{
						(textWidget as SimpleText).FontHeight = num;
					}
					else if (textWidget is RichText)
					{
						(textWidget.Nodes[0] as TextStyle).Size = num;
					}
				}
			}
			// Raised on every text change, including each frame of a count.
			ValueChanged.SafeInvoke();
		}
	}
}
