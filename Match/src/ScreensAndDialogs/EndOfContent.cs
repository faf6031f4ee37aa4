/*
 * Shows an end-of-content dialog whose window either plays a no-social animation or shows one
 * button per configured social link, and each button opens its link in an external viewer. The
 * constructor builds the layout once: it keeps only links defined in config, runs an animation
 * named after how many there are, and wires buttons Btn01, Btn02 and so on in list order.
 * ApplyMapSnapshot is called separately to paint the map snapshot onto an image inside the dialog.
 */
namespace Match.ScreensAndDialogs
{
    using System;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using RainbowDash;
    using ScreensAndDialogs.Map;
    using Android.Net;
    using Android.Content;

    public class EndOfContent : Dialog
    {
        /// <summary>
        /// A blank or whitespace config value leaves the entry undefined, and its link stays null.
        /// </summary>
        private class SocialNetworkingServiceLink
        {
            readonly string link;

            public string Name { get; }
            public bool IsDefined { get; }

            public SocialNetworkingServiceLink(string name, string linkFromConfig)
            {
                Name = name;
                IsDefined = !string.IsNullOrWhiteSpace(linkFromConfig);
                if (IsDefined)
                {
                    link = $"http://{linkFromConfig}";
                }
            }

            /// <summary>
            /// Call only on defined entries, since link is null otherwise. NewTask is required on
            /// Android when starting an activity from the application context rather than from an
            /// activity.
            /// </summary>
            public void OpenLink()
            {
                var uri = Android.Net.Uri.Parse(link);
                var intent = new Intent(Intent.ActionView, uri);
                intent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }

        /// <summary>
        /// The order of this list decides which button slot each service gets.
        /// </summary>
        readonly System.Collections.Generic.List<SocialNetworkingServiceLink> socialNetworkingServiceLinks = new System.Collections.Generic.List<SocialNetworkingServiceLink>
        {
            new SocialNetworkingServiceLink("Facebook", The.Config.FacebookLink),
            new SocialNetworkingServiceLink("Instagram", The.Config.InstagramLink),
            new SocialNetworkingServiceLink("YouTube", The.Config.YouTubeLink),
            new SocialNetworkingServiceLink("Twitter", The.Config.TwitterLink)
        };

        public EndOfContent() : base("Shell/EndOfContent", "Show", Layer.Dialog)
        {
            Root["ExitBtn"].Clicked = Close;

            var content = Root["Window"];

            var defined = this.socialNetworkingServiceLinks.Where(l => l.IsDefined).ToArray();
            // Underage players get the no-social layout even when links are configured.
            if (defined.Length == 0 || The.Progress.IsUnderage())
            {
                content.RunAnimation("NoAnySocial");
                return;
            }

            // The animation name is the count itself, so two defined links run animation "2", and
            // the scene needs one animation per possible count.
            content.RunAnimation($"{defined.Length}");
            for (var idx = 0; idx < defined.Length; idx++)
            {
                var service = defined[idx];
                // D2 pads the one-based index, so the first service goes to "Btn01" and the third
                // to "Btn03".
                var button = content.Find<Lime.Button>($"Btn{idx + 1:D2}");
                button["Caption"].RunAnimation(service.Name);
                button.Clicked += service.OpenLink;
            }
        }

        public void ApplyMapSnapshot()
        {
            Map.Map.Snapshot.ApplyOnImage(Root.Find<Lime.Image>("MapPieceRenderToTextureHere"));
        }
    }
}
