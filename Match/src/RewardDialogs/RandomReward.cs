/*
 * A dialog that lists random chest rewards through the shared RewardDialog setup, with clickable
 * descriptions. It can show a custom title, and it runs an optional callback when it closes.
 */
using System;
using System.Collections.Generic;
using Lime;
using SpaceRanger;

namespace Match.RewardDialogs
{
    public class RandomReward : RewardDialog
    {
        private Action onClose;

        public RandomReward(List<ChestBonus> rewards, RewardDialog.BoxType boxType, string customTitle = null, Action onClose = null)
            : base("Shell/RandomReward", "Show")
        {
            this.onClose = onClose;

            (Root["Title"] as IText).OverflowMode = TextOverflowMode.Minify;
            (Root["TextForReward"] as IText).OverflowMode = TextOverflowMode.Minify;
            (Root["TextForResources"] as IText).OverflowMode = TextOverflowMode.Minify;

            Root["BtnOk"].Clicked = Close;

            // A null or empty customTitle keeps the title set in the scene.
            if (!string.IsNullOrEmpty(customTitle))
                Root["Title"].Text = customTitle;

            SetupRewards(Root, rewards, boxType, true);
        }

        /// <summary>
        /// The OK button and the Android back button both come here, so onClose runs before the
        /// base close on every Close call; a null callback is allowed through SafeInvoke.
        /// </summary>
        public override void Close()
        {
            onClose.SafeInvoke();
            base.Close();
        }

        protected override bool HandleAndroidBackButton()
        {
            Close();
            return true;
        }
    }
}
