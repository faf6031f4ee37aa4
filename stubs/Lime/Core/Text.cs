// Stand-in for the Lime engine: text widgets (text is kept and measured with the stand-in fonts).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lime
{
	/// <summary>
	/// Holds the state of text widgets and measures text as plain lines with the font; layout,
	/// caret drawing and rich markup are not rendered here.
	/// </summary>
	public enum TextOverflowMode
	{
		Default,
		Minify,
		Shrink = Minify,
		Ellipsis,
		Ignore,
	}

	public enum HAlignment
	{
		Left,
		Center,
		Right,
		Justify,
	}

	public enum VAlignment
	{
		Top,
		Center,
		Bottom,
		Justify,
	}

	public delegate void TextProcessorDelegate(ref string text, Widget widget);

	public interface IText
	{
		string Text { get; set; }
		string DisplayText { get; }
		TextOverflowMode OverflowMode { get; set; }
		event TextProcessorDelegate TextProcessor;
		Rectangle MeasureText();
		void Invalidate();
	}

	public interface ICaretPosition
	{
		bool IsVisible { get; set; }
		int TextPos { get; set; }
		Vector2 WorldPos { get; }
	}

	public class CaretPosition : ICaretPosition
	{
		public bool IsVisible { get; set; }
		public int TextPos { get; set; }
		public Vector2 WorldPos { get; set; }
	}

	public abstract class TextBase : Image, IText
	{
		private string text = string.Empty;

		public IFont Font { get; set; }
		public float FontHeight { get; set; } = 15;
		public float Spacing { get; set; }
		public float LetterSpacing { get; set; }
		public HAlignment HAlignment { get; set; }
		public VAlignment VAlignment { get; set; }
		public TextOverflowMode OverflowMode { get; set; }
		public bool WordSplitAllowed { get; set; }
		public bool ForceUncutText { get; set; }
		public Color4 TextColor { get; set; } = Color4.White;
		public int MaxDisplayCharacters { get; set; } = -1;
		public bool Localizable { get; set; }
		public ICaretPosition Caret { get; } = new CaretPosition();
		public event TextProcessorDelegate TextProcessor;

		public override string Text
		{
			get => text;
			set => text = value ?? string.Empty;
		}

		public virtual string DisplayText
		{
			get {
				var s = Localizable ? Localization.GetString(text) : text;
				TextProcessor?.Invoke(ref s, this);
				return s;
			}
		}

		protected virtual string PlainText => DisplayText;

		public Vector2 ContentPosition => Vector2.Zero;

		public Rectangle MeasureText()
		{
			var font = Font ?? FontPool.Instance.DefaultFont;
			var lines = (PlainText ?? string.Empty).Split('\n');
			float width = 0;
			foreach (var l in lines) {
				width = Math.Max(width, font.MeasureTextLine(l, FontHeight, LetterSpacing).X);
			}
			var height = lines.Length * FontHeight + (lines.Length - 1) * Spacing;
			return new Rectangle(0, 0, width, height);
		}

		public int CalcNumCharacters() => (PlainText ?? string.Empty).Length;

		/// <summary>
		/// Does nothing in this stub, unlike Lime, which marks the text to be laid out again.
		/// </summary>
		public void Invalidate()
		{
		}
	}

	public class SimpleText : TextBase
	{
		public SimpleText()
		{
		}

		public SimpleText(string text)
		{
			Text = text;
		}
	}

	public class Text : TextBase
	{
	}

	public static class TextExtensions
	{
		public static void Minify(this IText text)
		{
			if (text != null) {
				text.OverflowMode = TextOverflowMode.Minify;
			}
		}
	}

	public class RichText : SimpleText
	{
		public static string Escape(string text)
		{
			return text?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		public static string Unescape(string text)
		{
			return text?.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
		}

		protected override string PlainText => Unescape(Regex.Replace(DisplayText ?? string.Empty, "<[^>]*>", string.Empty));
	}

	public class TextStyle : Node
	{
		public static readonly TextStyle Default = new TextStyle();

		public IFont Font { get; set; }
		public float Size { get; set; } = 15;
		public float SpaceAfter { get; set; }
		public bool Bold { get; set; }
		public Color4 TextColor { get; set; } = Color4.White;
		public ITexture ImageTexture { get; set; }
		public Vector2 ImageSize { get; set; }
		public float LetterSpacing { get; set; }
	}

	public enum SoftKeyboardType
	{
		Default,
		Numeric,
		Phone,
		Email,
	}

	public class EditorParams
	{
		public static Predicate<string> AcceptNumber = s => Regex.IsMatch(s ?? string.Empty, @"^-?\d*$");

		public int MaxLength { get; set; }
		public int MaxLines { get; set; }
		public Predicate<string> AcceptText { get; set; }
		public SoftKeyboardType SoftKeyboardType { get; set; }
		public bool SelectAllOnFocus { get; set; }
	}

	public interface ICaretPresenter : IPresenter
	{
		Vector2 Position { get; set; }
		Color4 Color { get; set; }
		bool Visible { get; set; }
	}

	public class VerticalLineCaret : CustomPresenter, ICaretPresenter
	{
		public Vector2 Position { get; set; }
		public Color4 Color { get; set; } = Color4.Black;
		public bool Visible { get; set; }
		public float Thickness { get; set; } = 1;
		public float Width { get; set; }
	}

	public class CaretParams
	{
		public ICaretPresenter CaretPresenter { get; set; }
		public float BlinkInterval { get; set; } = 0.5f;
		public bool FollowTextColor { get; set; }
	}

	public class CaretDisplay
	{
		/// <summary>
		/// This stub ignores its arguments and shows no caret, unlike Lime, which draws a blinking
		/// caret in the container.
		/// </summary>
		public CaretDisplay(Widget container, ICaretPosition caret, CaretParams caretParams)
		{
		}
	}

	/// <summary>
	/// Text editing over a text widget: typed text (see <see cref="WindowInput.TypeText"/>) is added at the caret.
	/// </summary>
	public class Editor
	{
		public Widget FocusableWidget { get; }
		public IText Text { get; }
		public EditorParams EditorParams { get; }
		public ICaretPosition CaretPos { get; }

		public Editor(Widget container, EditorParams editorParams, Widget focusableWidget = null)
		{
			Text = container as IText;
			CaretPos = (container as TextBase)?.Caret;
			EditorParams = editorParams;
			FocusableWidget = focusableWidget ?? container;
			container.Tasks.Add(EditTask(), this);
		}

		private IEnumerator<object> EditTask()
		{
			while (true) {
				var typed = Window.Current?.Input.TextInput;
				if (!string.IsNullOrEmpty(typed) && Widget.Focused == FocusableWidget && Text != null) {
					foreach (var c in typed) {
						var current = Text.Text ?? string.Empty;
						string next;
						if (c == '\b') {
							next = current.Length > 0 ? current.Substring(0, current.Length - 1) : current;
						} else {
							// In this stub typed characters are appended at the end and backspace
							// drops the last one, unlike Lime, which edits at the caret position.
							next = current + c;
						}
						if (EditorParams?.MaxLength > 0 && next.Length > EditorParams.MaxLength) {
							continue;
						}
						if (EditorParams?.AcceptText != null && !EditorParams.AcceptText(next)) {
							continue;
						}
						Text.Text = next;
						if (CaretPos != null) {
							CaretPos.TextPos = next.Length;
						}
					}
				}
				yield return null;
			}
		}
	}
}
