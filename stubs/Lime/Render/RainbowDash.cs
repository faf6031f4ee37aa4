// Stand-in for RainbowDash (the engine's debug menu): a plain menu of widgets; tapping an item runs its action.
using System;
using System.Collections.Generic;
using Lime;

namespace RainbowDash
{
	/// <summary>
	/// Shown, the menu lies over the container and takes the input scope; it is hidden when asked or
	/// when its root is disposed with the container's content.
	/// </summary>
	public class Menu
	{
		private readonly Widget container;
		private readonly int layer;
		private readonly List<Section> sections = new List<Section>();
		private bool shown;

		public Frame Root { get; }
		public bool IsShown => shown;

		public event Action Hidden;

		public Menu(Widget container, int layer = RenderChain.MaxLayer)
		{
			this.container = container;
			this.layer = layer;
			Root = new MenuFrame(this) { Id = "RainbowDashMenu", Layer = layer };
		}

		public Section Section(string header = null)
		{
			var section = new Section(this, header);
			sections.Add(section);
			Root.AddNode(section.Frame);
			return section;
		}

		public void Show()
		{
			if (!shown) {
				shown = true;
				Root.Size = container.Size;
				container.PushNode(Root);
				Root.Input.RestrictScope();
			}
		}

		public void Hide()
		{
			if (shown) {
				shown = false;
				Root.Input.DerestrictScope();
				Root.Unlink();
				Hidden?.Invoke();
			}
		}

		private class MenuFrame : Frame
		{
			private readonly Menu menu;

			public MenuFrame(Menu menu)
			{
				this.menu = menu;
			}

			public override void Dispose()
			{
				menu.Hide();
				base.Dispose();
			}
		}
	}

	public class Section
	{
		public Menu Menu { get; }
		public string Header { get; }
		public Frame Frame { get; }

		internal Section(Menu menu, string header)
		{
			Menu = menu;
			Header = header;
			Frame = new Frame { Id = "RainbowDashSection" };
			if (header != null) {
				Frame.AddNode(new SimpleText { Id = header, Text = header });
			}
		}

		public Item Item(string text, Action action)
		{
			var item = new Item(text, action);
			Frame.AddNode(item);
			return item;
		}

		public Section SubSection(string header)
		{
			var section = new Section(Menu, header);
			Frame.AddNode(section.Frame);
			return section;
		}
	}

	// An item is a button whose id is its first label; a tap (Clicked) runs the action.
	public class Item : Button
	{
		public Action Action { get; set; }

		public Item(string text, Action action)
		{
			Id = text;
			Text = text;
			Action = action;
			Clicked = Activate;
		}

		public void Activate()
		{
			Action?.Invoke();
		}
	}

	public static class NiceColors
	{
		private static readonly Color4[] accentColors = {
			new Color4(231, 76, 60),
			new Color4(46, 204, 113),
			new Color4(52, 152, 219),
			new Color4(241, 196, 15),
			new Color4(155, 89, 182),
			new Color4(26, 188, 156),
			new Color4(230, 126, 34),
		};

		public static Color4 AccentColor(int index)
		{
			return accentColors[(index % accentColors.Length + accentColors.Length) % accentColors.Length];
		}

		public static Color4 DarkTextColor(int index)
		{
			var c = AccentColor(index);
			return new Color4((byte)(c.R / 2), (byte)(c.G / 2), (byte)(c.B / 2), c.A);
		}
	}

	// The disk-filling test tool is not rebuilt: nothing is written, so nothing is ever filled.
	public static class Utility
	{
		public static void FillDiskSpace()
		{
		}

		public static long GetFilledDiskSpace()
		{
			return 0;
		}

		public static void FreeDiskSpace()
		{
		}
	}
}
