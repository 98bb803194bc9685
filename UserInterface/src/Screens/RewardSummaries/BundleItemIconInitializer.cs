/*
 * Binds one numbered slot of the bundle items clip to a reward. The two-argument Init finds the
 * slot's amount text and icon by index and hides them. The three-argument Init then fills them
 * from the reward and shows them, so slots that get no reward stay hidden.
 */
using Game.Rewards;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using Game.DataTables;

namespace UserInterface.Screens.RewardSummaries
{
    public class BundleItemIconInitializer
    {
        float? scale = null;

        public Textfield Amount { get; private set; }

        public MovieClip Icon { get; private set; }

        /// <summary>
        /// False when either child named for the index is missing, and SetVisible then does
        /// nothing.
        /// </summary>
        public bool IsInitialized => Amount != null && Icon != null;

        public void Init(MovieClip bundleItems, int index, QuantifiedReward reward)
        {
            Init(bundleItems, index);
            Init(reward);
            SetVisible(true);
        }

        public void Init(MovieClip bundleItems, int index)
        {
            Amount = bundleItems.GetChildByName("textAmount_" + index) as Textfield;
            Icon = bundleItems.GetChildByName("icon_" + index) as MovieClip;
            SetVisible(false);
        }

        void Init(QuantifiedReward reward)
        {
            if(reward.Reward is CharacterData)
            {
                // Character rewards are raised by 14 and drawn at scale 1.6. All other rewards
                // pass a null scale to ShowReward.
                Icon.Y -=14;
                scale = 1.6f;
            }

            FlashTools.SetQuantifiedRewardAmount(Amount, reward);
            FlashTools.ShowReward(reward.Reward, Icon, scale, false);
        }

        void SetVisible(bool isVisible)
        {
            if(IsInitialized)
            {
                Amount.Visible = isVisible;
                Icon.Visible = isVisible;
            }
        }
    }
}
