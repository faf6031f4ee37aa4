/*
 * Shows one playset item's popup. It picks the item's frame by set name and one-based two-digit
 * index, shows the "Get" or "Info" state, and writes the current date as the found date. A
 * recently collected item hides toward the tray instead of using the caller's marker.
 */
#pragma warning disable 642
using System;
using Lime;

namespace Match
{
    internal class PlaysetItemDetailsDialog : Dialog
    {
        private readonly bool isJustRecentlyGet;

        public PlaysetItemDetailsDialog(PlaysetModel.PlaysetConfig playsetConfig, int itemIndex, bool isJustRecentlyGet) 
            : base("Shell/PlaysetItemDetails", "Show", Layer.Dialog)
        {
            this.isJustRecentlyGet = isJustRecentlyGet;

            var itemConfig = playsetConfig.Items[itemIndex];

            Root["BtnBack"].Clicked += Close;
            Root["BtnOk"].Clicked += Close;

            // For example, index 0 of set "Woody" selects "WoodyItem01".
            Root["Items"].RunAnimation(string.Format("{0}Item{1:00}", playsetConfig.Name, itemIndex+1));
            Root["Info"].RunAnimation( itemConfig.IsUnlocked(playsetConfig) ? "Get" : "Info"); 
            Root["Info/Date"].Text = "[]Found {0}".Localize(DateTime.Now.ToShortDateString());
            Root["Ui"].RunAnimation(isJustRecentlyGet ? "ShowWhenGet" : "Show");
        }

        protected override void Hide(string markerId = "Hide", string animationId = null)
        {
            base.Hide(isJustRecentlyGet ? "HideToTray" : markerId, animationId);
        }
    }
}
