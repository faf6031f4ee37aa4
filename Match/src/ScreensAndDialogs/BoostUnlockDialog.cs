/*
 * Decides whether a dialog announcing a free boost or power-up should appear for a level, then
 * builds it. NeedShow scans both unlock tables for an item that is free at the level and already
 * holds at least Amount charges. The constructor picks one free item and passes its enum name to
 * Setup, which drives the scene's animations and texts. The claim button only closes the dialog,
 * and the debug menu can rerun Setup for any item.
 */
namespace Match.ScreensAndDialogs
{
    using System.Linq;

    using Lime;
    using RainbowDash;

    using Match.ScreensAndDialogs.SceneElements;
    using Match.Statistics;

    class BoostUnlockDialog : Dialog
    {
        /// <summary>
        /// Used both as the charge threshold in NeedShow and as the number shown on the counter and
        /// in the tip.
        /// </summary>
        private const int Amount = 3;

        /// <summary>
        /// Shows only when some boost that is free at this level already has at least Amount of
        /// charges.
        /// </summary>
        public static bool NeedShow(LevelIdentity levelIdentity)
        {
            return Boosters.UnlockLevels.Any(b => Boosters.IsFree(b.Key, levelIdentity, notCurrentWorksToo: true) && Boosters.GetCount(b.Key) >= Amount) || 
                PowerUps.UnlockLevels.Any(b => PowerUps.IsFree(b.Key, levelIdentity, notCurrentWorksToo: true) && PowerUps.GetCount(b.Key) >= Amount);
        }

        public BoostUnlockDialog(LevelIdentity levelIdentity) : base("Shell/BoostUnlockDialog", "Show", Layer.Dialog)
        {
            var type = null as string;
            // The last matching booster wins, and any matching power-up after it overrides it.
            foreach (var boosterLevel in Boosters.UnlockLevels)
            {
                if (Boosters.IsFree(boosterLevel.Key, levelIdentity, notCurrentWorksToo: true))
                {
                    type = boosterLevel.Key.ToString();
                }
            }


            foreach (var powerupLevel in PowerUps.UnlockLevels)
            {
                if (PowerUps.IsFree(powerupLevel.Key, levelIdentity, notCurrentWorksToo: true))
                {
                    type = powerupLevel.Key.ToString();
                }
            }

            // Close does not return, so Setup still runs with a null type.
            if (type == null)
            {
                Logger.Write("BoostUnlockDialog failed");
                Close();
            }

            // The enum name doubles as the animation name run on the description, texture and name
            // widgets.
            this.Setup(type);
            this.Root["BtnClaim"].Clicked = Close;
        }

        private void Setup(string type)
        {
            this.Root["BonusesDescription"].RunAnimation(type);
            this.Root["RewardTemplate"]["Texture"].RunAnimation(type);
            this.Root["NameGroup"].RunAnimation(type);
            // The single-digit counter layout fits Amount, which is 3.
            this.Root["CounterGroup"].RunAnimation("OneDigit");
            this.Root["CounterGroup"]["Counter"].Text = Amount.Localize();
            // The "[]" prefix is kept as part of the localization key.
            this.Root["Tip"].Text = "[]Great! Here are {0} more for you to use as you like!".Localize(Amount);
        }

        public override void FillDebugMenuItems(RainbowDash.Menu menu)
        {
            var section = menu.Section("Select boost");
            foreach (var boosterLevel in Boosters.UnlockLevels)
            {
                var type = boosterLevel.Key.ToString();
                // type is declared inside the loop, so each lambda captures its own value and
                // restyles the open dialog in place.
                section.Item(type, () => Setup(type));
            }

            foreach (var powerupLevel in PowerUps.UnlockLevels)
            {
                var type = powerupLevel.Key.ToString();
                section.Item(type, () => Setup(type));
            }

            // Base debug items follow the boost list.
            base.FillDebugMenuItems(menu);
        }
    }
}
