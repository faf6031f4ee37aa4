/*
 * Base for reward dialogs, with static helpers that fill a scene's reward slots from ChestBonus
 * entries. SetupRewards picks the layout animation and clones the hidden template into each slot.
 * SetupRewardTemplate then sets the template's look and count text according to the bonus type.
 */
using System;
using System.Collections.Generic;
using Lime;
using SpaceRanger;

namespace Match.RewardDialogs
{
    public class RewardDialog : Dialog
    {
        /// <summary>
        /// Slots Reward01 to Reward05 exist for at most this many rewards; any extra rewards in the
        /// list are not shown.
        /// </summary>
        private const int MaximumRewardCount = 5;

        protected RewardDialog(string scenePath, string animation)
            : base(scenePath, animation, Layer.Dialog)
        {
        }

        protected RewardDialog(string scenePath)
            : base(scenePath, "Show", Layer.Dialog)
        {
        }

        protected static void SetupRewards(Widget root, List<ChestBonus> rewards, BoxType boxType, bool setupDescriptions = false)
        {
            // Seven rewards give count 5, so Rewards plays "Get5"; an empty list plays no layout
            // animation and fills no slots.
            var count = Math.Min(rewards.Count, MaximumRewardCount);
            if (count > 0)
                root["Rewards"].RunAnimation("Get" + count);

            // BoxGroup is optional in the scene; when present, it plays the box type's name, such
            // as "Large".
            var boxGroup = root.TryFindNode("BoxGroup");
            if (boxGroup != null)
                boxGroup.RunAnimation(boxType.ToString());

            for (var i = 0; i < count; i++)
            {
                // Each slot gets its own visible clone of the hidden RewardTemplate, centred
                // inside it.
                var template = root["RewardTemplate"].Clone().AsWidget;
                template.Visible = true;
                var slot = root["Reward0" + (i + 1)];
                slot.AddNode(template);
                template.CenterOnParent();

                var bonus = rewards[i];
                // tipName is captured for each loop pass, so clicking a slot plays the description
                // animation for that slot's own reward type.
                var tipName = bonus.Type.ToString();
                SetupRewardTemplate(template, bonus.Type, bonus.Amount);

                if (setupDescriptions)
                    slot.Clicked += () => root["DescriptionGroup"].RunAnimation(tipName);
            }
        }

        public static void SetupRewardTemplate(Widget widget, ChestBonus bonus)
        {
            SetupRewardTemplate(widget, bonus.Type, bonus.Amount);
        }

        /// <summary>
        /// Lives and boosters choose a singular animation when amount is 1: one life plays
        /// "SingleLife", three play "Lives". A diamond chest falls back to the gold chest animation
        /// with a logged warning when the widget has no diamond animation.
        /// </summary>
        protected static void SetupRewardTemplate(Widget widget, ChestBonusType type, int amount)
        {
            switch (type)
            {
                case ChestBonusType.Coins:
                    widget.RunAnimation(type.ToString());
                    widget["Value"].Text = amount.Localize("N0");
                    break;
                case ChestBonusType.Lives:
                    widget.RunAnimation(amount == 1 ? "SingleLife" : "Lives");
                    widget["Counter"].Text = amount.Localize("N0");
                    break;
                case ChestBonusType.BronzeChest:
                case ChestBonusType.SilverChest:
                case ChestBonusType.GoldChest:
                    widget.RunAnimation(type.ToString());
                    break;
                case ChestBonusType.DiamondChest:
                    if (!widget.TryRunAnimation(type.ToString()))
                    {
                        Logger.Write("[WARNING] Trying to play diamond chest animation in reward dialog, but no animation found! Using gold chest animation instead. (" + widget.ToString() + ")");
                        widget.RunAnimation(ChestBonusType.GoldChest.ToString());
                    }
                    break;
                // Any type not listed above is treated as a booster, and the nested Texture node
                // plays the type name.
                default:
                    widget.RunAnimation(amount == 1 ? "SingleBooster" : "Booster");
                    widget["BoosterType"]["Texture"].RunAnimation(type.ToString());
                    widget["Counter"].Text = amount.Localize("N0");
                    break;
            }
        }

        public enum BoxType
        {
            Small = 0,
            Medium = 1,
            Large = 2,
            Super = 3,
        }
    }
}
