/*
 * Loads a two-slot character board from the asset bundle into a container and shows one character
 * in each slot. KBCharSlot holds a child widget per character, named "Char_" plus the enum name.
 * It makes only the matching child visible and loads that child's external scenes the first time
 * it is shown. KBChars builds both slots, assigns their characters from the config, replaces the
 * container's content, and plays "Init" on each slot.
 */
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class KBCharsConfig
	{
		public Character Left;
		public Character Right;
	}

	public class KBCharSlot
	{
		readonly Widget root;
		readonly Widget chars;
		Character currentCharacter;
		/// <summary>
		/// Names whose external scenes are already loaded, so each child is loaded at most once per
		/// slot.
		/// </summary>
		readonly List<string> loadedCharacters = new List<string>();

		public KBCharSlot(Widget root)
		{
			this.root = root;
			chars = root.Find<Widget>("Char");
			// Runs with currentCharacter still at its default value, before any assignment.
			UpdateCurrentCharacter();
		}

		public Character CurrentCharacter
		{
			get => currentCharacter;
			set
			{
				// Assigning the character a slot already has does nothing.
				if (currentCharacter != value) {
					currentCharacter = value;
					UpdateCurrentCharacter();
				}
			}
		}

		/// <summary>
		/// Marker played by the final cascade when a level ends; a null value makes it skip the
		/// slot.
		/// </summary>
		public string DoneAnimation = "Done";

		void UpdateCurrentCharacter()
		{
			bool wasLoaded = false;
			string name = "Char_" + currentCharacter.ToString();
			foreach (Node node in chars.Nodes) {
				var widget = node.AsWidget;
				if (widget != null) {
					// With Character.None every child is hidden, even one named to match.
					bool showWidget = currentCharacter != Character.None && widget.Id == name;
					if (showWidget && !loadedCharacters.Contains(name)) {
						widget.LoadExternalScenes();
						loadedCharacters.Add(name);
						wasLoaded = true;
					}
					widget.Visible = showWidget;
				}
			}
			// The current animation is restarted only after new scenes are loaded.
			if (wasLoaded && !string.IsNullOrEmpty(chars.CurrentAnimation)) {
				chars.RunAnimation(chars.CurrentAnimation);
			}
		}

		public Node Show()
		{
			return root.RunAnimation("Show");
		}

		public Node Hide()
		{
			return root.RunAnimation("Hide");
		}

		public Node RunAnimation(string markerId)
		{
			return chars.RunAnimation(markerId);
		}
	}

	public class KBChars
	{
		public KBCharSlot Left { get; private set; }
		public KBCharSlot Right { get; private set; }

		public KBChars(Widget container, KBCharsConfig config)
		{
			var pnl = (Widget)Node.CreateFromAssetBundle("Shell/Chars/KBCharsBoard");
			Left = new KBCharSlot(pnl.Find<Widget>("Char_Left"));
			Right = new KBCharSlot(pnl.Find<Widget>("Char_Right"));
			Left.CurrentCharacter = config.Left;
			Right.CurrentCharacter = config.Right;

			// Anything already in the container is removed before the board is added.
			container.Nodes.Clear();
			container.AddNode(pnl);
			pnl.CenterOnParent();
			pnl.ExpandToContainerWithAnchors();

			Left.RunAnimation("Init");
			Right.RunAnimation("Init");
		}

		/// <summary>
		/// Left is checked first, so if both slots hold the character, Left is returned.
		/// </summary>
		public KBCharSlot Find(Character character)
		{
			if (Left.CurrentCharacter == character) {
				return Left;
			} else if (Right.CurrentCharacter == character) {
				return Right;
			} else {
				return null;
			}
		}
	}
}
