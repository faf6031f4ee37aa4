/*
 * Drives an in-game pop-up menu: a menu button toggles it, or opens Options directly in
 * options-only mode, and the menu's leave and options buttons hide it before acting. Opened holds
 * the state, and Show and Hide ignore calls while the root's animation is still running, so fast
 * clicks cannot stack animations. While the menu is open, input is restricted to its scope. A
 * coroutine hides it on Backspace or when a tutorial appears, and the per-frame Updating handler
 * hides it on a click outside. VolumeManager separately exposes the audio group volumes as floats
 * and as on/off flags.
 */
namespace Match.ScreensAndDialogs
{
    using System;
    using System.Collections.Generic;

    using Lime;
    using RainbowDash;
    using Match.ScreensAndDialogs.SceneElements;

    public class InGameMenuControl
    {
        /// <summary>
        /// Map, Quit and Back share one underlying value, so the switch in InGameMenuControlScene
        /// treats all three the same, and they cannot be told apart at run time.
        /// </summary>
        public enum ExitButtonType
        {
            None,
            Map,
            Quit = Map,
            Back = Map
        }

        public static readonly VolumeManager Volume = new VolumeManager();

        public class VolumeManager
        {
            public float Music
            {
                get { return AudioSystem.GetGroupVolume(AudioChannelGroup.Music); }
                set { AudioSystem.SetGroupVolume(AudioChannelGroup.Music, value); }
            }

            public float Sound
            {
                get { return AudioSystem.GetGroupVolume(AudioChannelGroup.Effects); }
                set { AudioSystem.SetGroupVolume(AudioChannelGroup.Effects, value); }
            }

            public float Voice
            {
                get { return AudioSystem.GetGroupVolume(AudioChannelGroup.Voice); }
                set { AudioSystem.SetGroupVolume(AudioChannelGroup.Voice, value); }
            }

            /// <summary>
            /// Any volume above a tiny epsilon counts as enabled, so a Music value of 0.5 reads as
            /// true. Setting true writes full volume 1 and false writes 0, so a partial level is
            /// not kept.
            /// </summary>
            public bool MusicEnable
            {
                get
                {
                    return Math.Abs(Music) > 1e-06f;
                }
                set { Music = value ? 1 : 0; }
            }

            public bool SoundEnable
            {
                get { return Math.Abs(Sound) > 1e-06f; }
                set { Sound = value ? 1 : 0; }
            }

            public bool VoiceEnable
            {
                get { return Math.Abs(Voice) > 1e-06f; }
                set { Voice = value ? 1 : 0; }
            }
        }

        public class InGameMenuControlScene
        {
            public Widget Root { get; }
            public string ShowAnimationName { get; }
            public string HideAnimationName { get; }
            public Button LeaveButton { get; }
            public Button OptionsButton { get; }

            /// <summary>
            /// Picks the show/hide animation pair from the exit type; any value other than None or
            /// Map throws. The root is put into its "Hidden" state right away, so the menu starts
            /// closed.
            /// </summary>
            public InGameMenuControlScene(Widget root, ExitButtonType exitButtonType)
            {
                this.Root = root;
                switch (exitButtonType)
                {
                    case ExitButtonType.None:
                        this.ShowAnimationName = "Show";
                        this.HideAnimationName = "Hide";
                        break;
                    case ExitButtonType.Map:
                        this.ShowAnimationName = "ShowFromGameScreen";
                        this.HideAnimationName = "HideFromGameScreen";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(exitButtonType), exitButtonType, null);
                }

                this.Root.RunAnimation("Hidden");
                this.LeaveButton = root.Find<Button>("BtnLeave");
                this.OptionsButton = root.Find<Button>("BtnMoreOptions");
            }
        }

        private readonly bool allowSelectLang;
        private readonly Action onBtnExitClick;
        private readonly OptionsDialog.VersionDisplay versionDisplay;

        public InGameMenuControlScene Scene { get; }

        public event Action WillShow;
        public event Action WillHide;
        public event Action OptionsShowing;

        public bool Opened { get; private set; }
        public bool DisableClicks { get; set; }
        public IconType Icon { get; set; }

        public InGameMenuControl(
            Widget rootWidget,
            Button menuButton,
            Action onBtnExitClick,
            bool allowSelectLang,
            ExitButtonType exitButtonType = ExitButtonType.None,
            bool optionsMenuOnly = false,
            OptionsDialog.VersionDisplay versionDisplay = null)
        {
            this.allowSelectLang = allowSelectLang;
            this.onBtnExitClick = onBtnExitClick;
            this.versionDisplay = versionDisplay;

            this.Scene = new InGameMenuControlScene(rootWidget, exitButtonType);

            // In options-only mode the pop-up is never shown, and each click creates a new Options
            // dialog.
            if (optionsMenuOnly)
            {
                menuButton.Clicked +=
                    () =>
                    {
                        if (DisableClicks)
                        {
                            return;
                        }
                        new Options(allowSelectLang);
                    };
            }
            else
            {
                menuButton.Clicked += ToggleMenu;
            }


            this.Scene.LeaveButton.Clicked += LeaveButton_Clicked;
            this.Scene.OptionsButton.Clicked += OptionsButton_Clicked;
            // Task runs on every update of the root and handles clicks outside the menu.
            this.Scene.Root.Updating += delta => Task();
        }

        public void Show()
        {
            // Does nothing if the menu is already open, still animating, or not under the topmost
            // dialog's root, so it cannot open beneath another dialog.
            if (this.Opened || this.Scene.Root.IsRunning || !this.Scene.Root.DescendantOf(Dialog.Top.Root))
            {
                return;
            }

            // WillShow is raised before Opened changes and before the animation starts.
            WillShow.SafeInvoke();

            this.Opened = true;
            this.Scene.Root.RunAnimation(this.Scene.ShowAnimationName);
            // Hide undoes this with DerestrictScope, so the two calls stay paired through the
            // Opened flag.
            this.Scene.Root.Input.RestrictScope();
            // A new task is added on each Show; its loop ends by itself once Opened turns false.
            this.Scene.Root.Tasks.Add(HandleBackspaceTask());
        }

        public void Hide()
        {
            // Calls during a running animation are dropped, including Hide calls from the
            // Backspace task while the show animation plays.
            if (!this.Opened || this.Scene.Root.IsRunning)
            {
                return;
            }

            WillHide.SafeInvoke();

            this.Opened = false;
            this.Scene.Root.RunAnimation(this.Scene.HideAnimationName);
            this.Scene.Root.Input.DerestrictScope();
        }

        public void ToggleMenu()
        {
            if (DisableClicks)
            {
                return;
            }

            if (this.Opened)
            {
                this.Hide();
            }
            else
            {
                this.Show();
            }
        }

        private void OptionsButton_Clicked()
        {
            if (DisableClicks)
            {
                return;
            }
            this.Hide();
            // The menu is hidden before Options is created, and Show is passed in as an Action
            // that Options can call later.
            new Options(this.allowSelectLang, this.Show);

            // Unlike WillShow and WillHide, this event is raised with a null check rather than
            // SafeInvoke.
            this.OptionsShowing?.Invoke();
        }

        private void LeaveButton_Clicked()
        {
            if (DisableClicks)
            {
                return;
            }
            this.Hide();
            this.onBtnExitClick.SafeInvoke();
        }

        /// <summary>
        /// Runs once per frame through yield return null. Opened is checked again on each pass, so
        /// the coroutine finishes on the frame after Hide clears it.
        /// </summary>
        private IEnumerator<object> HandleBackspaceTask()
        {
            while (this.Opened)
            {
                if (this.Scene.Root.Input.WasKeyReleased(Key.BackSpace))
                {
                    this.Hide();
                }

                // An active tutorial dialog closes the menu on every frame it exists.
                if (TutorialDialog.Instance != null)
                {
                    this.Hide();
                }

                yield return null;
            }
        }

        private void Task()
        {
            if (!this.Opened)
            {
                return;
            }

            // For a press outside the menu, a click on the version display toggles that display
            // and leaves the menu open; any other outside press hides the menu.
            if (this.Scene.Root.Input.WasMousePressed() &&
                !this.Scene.Root.IsMouseOverThisOrDescendant())
            {
                if (versionDisplay != null && this.versionDisplay.Widget.IsMouseOverLegacy())
                {
                    versionDisplay.Toggle();
                    return;
                }
                else
                {
                    this.Hide();
                }
            }


        }
    }
}
