/*
 * A popup menu built inside an owner widget from three child templates (item, gap and separator)
 * that are detached at construction and cloned on demand. Items and delimiters are stacked top to
 * bottom by placing each clone at the owner's current height and then growing that height. A
 * delimiter is only recorded as pending and is inserted just before the next item. Show starts a
 * late task that reveals the menu clamped inside the world and keeps it open until a mouse button
 * is released or Hide is called.
 */
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.Editor
{
	internal class ContextMenu
	{
		/// <summary>
		/// None means nothing goes before the next item, Default puts a gap between consecutive
		/// items, and Special puts a separator requested by AddSeparator.
		/// </summary>
		enum Delimiter
		{
			None,
			Default,
			Special
		}

		ContextMenu.Delimiter nextDelimiter;

		Lime.Widget owner;

		Lime.Widget itemTemplate;
		Lime.Widget gapTemplate;
		Lime.Widget separatorTemplate;

		bool isClickWaiting;
		
		/// <summary>
		/// The templates are unlinked so they are neither displayed nor removed by Clear, which
		/// disposes every child of the owner.
		/// </summary>
		public ContextMenu(Lime.Widget menuOwner)
		{
			itemTemplate = menuOwner.Find<Widget>("ItemTemplate");
			itemTemplate.Unlink();
			
			gapTemplate = menuOwner.Find<Widget>("GapTemplate");
			gapTemplate.Unlink();
			
			separatorTemplate = menuOwner.Find<Widget>("SeparatorTemplate");
			separatorTemplate.Unlink();
			
			owner = menuOwner;
			owner.Height = 0;
			owner.Visible = false;
		}
		
		public void Add(string text, System.Action onClick)
		{
			AddItem(text, null, onClick);
		}
		
		public void Add(string text, string iconPath, System.Action onClick)
		{
			AddItem(text, iconPath, onClick);
		}
		
		public void AddSeparator()
		{
			nextDelimiter = ContextMenu.Delimiter.Special;
		}
		
		/// <summary>
		/// Resets to an empty menu; since templates were unlinked in the constructor they survive
		/// and can be cloned again.
		/// </summary>
		public void Clear()
		{
			nextDelimiter = ContextMenu.Delimiter.None;
			owner.Height = 0;
			while (owner.Nodes.Count > 0)
			{
				owner.Nodes[0].UnlinkAndDispose();
			}
		}
		
		/// <summary>
		/// The flag is read by ClickWaitTask each frame, so a later Hide closes the menu on the
		/// following frame.
		/// </summary>
		public void Show(Lime.Vector2 position)
		{
			isClickWaiting = true;
			owner.LateTasks.Add(ClickWaitTask(position), null);
		}
		
		public void Hide()
		{
			isClickWaiting = false;
		}

		/// <summary>
		/// Inserting the pending delimiter before the item means a separator requested after the
		/// last item never appears. One requested before the first item is drawn above it.
		/// </summary>
		private void AddItem(string text, string iconPath, System.Action onClick)
		{
			switch (nextDelimiter)
			{
				case Delimiter.Default:
					AddNewDelimiter(this.gapTemplate);
					break;
				case Delimiter.Special:
					AddNewDelimiter(this.separatorTemplate);
					break;
			}

			AddNewItem(text, iconPath, onClick);
		}
		
		private void AddNewDelimiter(Lime.Widget template)
		{
			var separator = template.Clone<Widget>();
			separator.Y = owner.Height;
			separator.AddToNode(owner);
			owner.Height += separator.Height;
			nextDelimiter = ContextMenu.Delimiter.None;
		}
		
		private Lime.Widget AddNewItem(string text, string texturePath, System.Action onClick)
		{
			var item = itemTemplate.Clone<Widget>();
			item.Y = owner.Height;
			item.AddToNode(owner);
			owner.Height += item.Height;
			// Marks that the next item, if any, must be preceded by a gap.
			nextDelimiter = Delimiter.Default;
			item.Find<Widget>("Content").Text = text;

			var mouseOver = item.Find<Widget>("Selection");
			mouseOver.Clicked += onClick;

			var frame = item.Find<Widget>("IconFrame");

			if (string.IsNullOrWhiteSpace(texturePath))
			{
				frame.Visible = false;
			}
			else
			{
				frame.Texture = new Lime.SerializableTexture(texturePath);
			}

			return item;
		}
		
		private Vector2 FitIntoWorld(Vector2 position)
		{
			// Keeps the whole menu inside the world; e.g. world width 1000, menu width 200 and X
			// 900 give X 800.
			return new Lime.Vector2(Mathf.Clamp(position.X, 0.0f, The.World.Width - owner.Width), Mathf.Clamp(position.Y, 0.0f, The.World.Height - owner.Height));
		}
		
		private IEnumerator<object> ClickWaitTask(Lime.Vector2 position)
		{
			owner.Visible = true;
			owner.Position = FitIntoWorld(position);
			WidgetExtensions.MoveToForeground(owner);
			var widgetInput = owner.Input;
			widgetInput.RestrictScope();
			do
			{
				yield return null;
			}
			while (isClickWaiting && !widgetInput.WasMouseReleased(0) && (!widgetInput.WasMouseReleased(1) && !widgetInput.WasMouseReleased(2)));
			widgetInput.DerestrictScope();
			owner.Visible = false;
		}
	}
}
