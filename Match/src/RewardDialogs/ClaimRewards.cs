/*
 * Shows a reward dialog for one collectible: each non-zero resource reward and its character. The
 * claim button credits gold to the player's progress and resources to the given city. It then
 * fires two statistics events, calls the caller's claimHandler and closes. The constructor builds
 * the whole display, and OnClick is the only action.
 */
using System;
using System.Linq;
using Lime;
using SpaceRanger;
using Match.Statistics;

namespace Match.RewardDialogs
{
    public class ClaimRewards : Dialog
    {
        private readonly CollectibleDesc config;
        private readonly City city;
        private readonly Action claimHandler;
        private readonly Kontagent.Location location;

        public ClaimRewards(City city, CollectibleDesc config, Kontagent.Location location, Action claimHandler)
            : base("Shell/ClaimRewards", "Show", Layer.Dialog)
        {
            this.city = city;
            this.config = config;
            this.claimHandler = claimHandler;
            this.location = location;

            // The Resources node plays an animation named after the count padded to two digits, so
            // three non-zero resources play "Res03".
            var resourceCount = config.Reward.NonZeroResources.Count();
            Root["Win/Resources"].RunAnimation(string.Format("Res{0:00}", resourceCount));

            // index is raised before use, so the first resource fills "Win/Res1Group" and the
            // third fills "Win/Res3Group"; group names are not zero-padded, unlike the animation
            // name above.
            var index = 0;
            foreach (var resource in config.Reward.NonZeroResources)
            {
                index++;
                var group = Root[string.Format("Win/Res{0}Group", index)];
                group["Amount"].Text = resource.Value.Localize("N0");
                // For Resource2 entries, every descendant frame whose id starts with "@Res" is
                // switched to the "Res02" animation, so the group shows that resource's art.
                if (resource.Key == ResourceType.Resource2)
                {
                    var frames = group.Descendants.OfType<Frame>().Where(frame => frame.Id.StartsWith("@Res"));
                    foreach (var frame in frames)
                        frame.RunAnimation("Res02");
                }
            }

            Root["BtnClaim"].Clicked = OnClick;

            var charContainer = Root["CharContainer"];
            // The container is emptied first so only the character named by config.Char is shown.
            charContainer.Nodes.Clear();
            var character = (Widget)Node.CreateFromAssetBundle(string.Format("Shell/Chars/Char_{0}", config.Char));
            character.PushToNode(charContainer);
            character.CenterOnParent();
            character.RunAnimation("UI");
        }

        private void OnClick()
        {
            // Gold goes to the global progress, while resources are added to this city's data for
            // that progress; the resource event reports only the Resource1 amount of the reward.
            The.Progress.GoldShift(config.RewardGold);
            city.Data(The.Progress).Resources.Add(config.Reward);
            Kontagent.FireGoldChangedEvent(location, config.RewardGold, "", "coins", true, false);
            Kontagent.FireResourceChangedEvent(location, config.Reward[ResourceType.Resource1], "", "res1", true);
            claimHandler.SafeInvoke();
            Close();
        }
    }
}
