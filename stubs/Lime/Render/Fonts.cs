// Stand-in for the Lime engine: fonts. No glyphs: every character is half the font height wide.
using System;
using System.Collections.Generic;

namespace Lime
{
	public interface IFont : IDisposable
	{
		Vector2 MeasureTextLine(string text, float fontHeight, float letterSpacing = 0);
	}

	public class Font : IFont
	{
		public const float CharWidthRatio = 0.5f;

		public string Name { get; }

		public Font(string name = "")
		{
			Name = name;
		}

		public Vector2 MeasureTextLine(string text, float fontHeight, float letterSpacing = 0)
		{
			if (string.IsNullOrEmpty(text)) {
				return new Vector2(0, fontHeight);
			}
			var width = text.Length * (fontHeight * CharWidthRatio + letterSpacing) - letterSpacing;
			return new Vector2(width, fontHeight);
		}

		/// <summary>
		/// Disposing does nothing in this stub; Lime's Font releases its glyph textures.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class SerializableFont : IFont
	{
		public string Name { get; set; }

		public SerializableFont()
		{
			Name = string.Empty;
		}

		public SerializableFont(string name)
		{
			Name = name;
		}

		private IFont Resolve() => FontPool.Instance[Name];

		public Vector2 MeasureTextLine(string text, float fontHeight, float letterSpacing = 0)
		{
			return Resolve().MeasureTextLine(text, fontHeight, letterSpacing);
		}

		public void Dispose()
		{
		}
	}

	public class SerializableCompoundFont : IFont
	{
		public List<string> FontNames { get; } = new List<string>();

		private IFont First()
		{
			return FontNames.Count > 0 ? FontPool.Instance[FontNames[0]] : FontPool.Instance.DefaultFont;
		}

		public Vector2 MeasureTextLine(string text, float fontHeight, float letterSpacing = 0)
		{
			return First().MeasureTextLine(text, fontHeight, letterSpacing);
		}

		public void ClearCache()
		{
		}

		public void Dispose()
		{
		}
	}

	public class FontPool
	{
		public static readonly FontPool Instance = new FontPool();

		private readonly Dictionary<string, IFont> fonts = new Dictionary<string, IFont>();

		public IFont DefaultFont { get; } = new Font("Default");

		public IFont this[string name]
		{
			get {
				if (string.IsNullOrEmpty(name)) {
					return DefaultFont;
				}
				lock (fonts) {
					if (!fonts.TryGetValue(name, out var font)) {
						font = new Font(name);
						fonts.Add(name, font);
					}
					return font;
				}
			}
		}

		public void Clear(bool disposeFonts = false)
		{
			lock (fonts) {
				if (disposeFonts) {
					foreach (var f in fonts.Values) {
						f.Dispose();
					}
				}
				fonts.Clear();
			}
		}
	}
}
