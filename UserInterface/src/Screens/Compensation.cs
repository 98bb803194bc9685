/*
 * Shows a popup that lists rewards with a title and description and closes on an accept tap. The
 * plain constructor takes strings that are localized once the popup reaches the stage. The tuna
 * constructor adds an inbox message whose text becomes the description. If claimOnMinimize is set,
 * it claims that message and saves player data when the app loses focus. The rewards go into a
 * masked, horizontally scrolling list that builds one item per reward on demand.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UserInterface.Redirections;
using UserInterface.MovieClips;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game.Online;
using Game.Rewards;
using Game.Components;
using static Game.Components.LifeManager;
using UserInterface.Components;
using Game.SaveData;

namespace UserInterface.Screens
{
    public class Compensation : UIMenu
    {
        public TemplateBg bg;
        public UITextField header;
        public Textfield textDesc;
        public UIButton btnAccept;
        public MovieClip itemsArea, bgScrollbar;

        private UIScrollingList itemsContainer;

        private string title, description;
        private List<QuantifiedReward> rewards;

        // Tuna gift
        private readonly TunaInboxMessage message;
        /// <summary>
        /// This and message are set only by the tuna constructor; with the plain constructor they
        /// stay false and null, so OnAppFocusLost does nothing.
        /// </summary>
        private readonly bool claimOnMinimize;
        
        public Compensation(List<QuantifiedReward> rewards, string title, string description)
        {
            this.rewards = rewards;
            this.title = title;
            this.description = description;
            // Runs for both constructors, since the tuna one chains here, so every compensation
            // popup clears both single-instance flags.
            SingleInstance = false;
            SingleInstanceOnTop = false;
        }

        public Compensation(List<QuantifiedReward> rewards, TunaInboxMessage message, bool claimOnMinimize) : this(rewards, Root.Instance.Localization.FormatString("UI.TunaGiftTitle"), message.message)
        {
            this.claimOnMinimize = claimOnMinimize;
            this.message = message;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Right, 0);
            header.Label = Root.Instance.Localization.FormatString(title);
            textDesc.HtmlText = Root.Instance.Localization.FormatString(description);
            if (textDesc.TextHeight > textDesc.Height)
            {
                ScrollableTextfield scrollText = new ScrollableTextfield(textDesc, true);
            }
            else
            {
                textDesc.VAlign = TextFormatVAlign.Bottom;
                bgScrollbar.Visible = false;
            }
            btnAccept.LabelID = "UI.Accept";
            if (rewards.Count > 0)
            {
                itemsContainer = new UIScrollingList();
                // The list's inner bounds are taken before itemsArea is moved and grown below. The
                // extra 200 units upward therefore apply only to itemsArea, which is also the
                // list's mask.
                itemsContainer.InnerBounds = itemsArea.GetBounds(itemsArea);
                
                itemsContainer.X = itemsArea.X;
                itemsContainer.Y = itemsArea.Y;
                AddChild(itemsContainer);
                itemsContainer.Mask = itemsArea;
                itemsContainer.Layout = new HorizontalLayout {
                    HSpacing = 16,
                    VAnchor = VerticalAnchor.Middle,
                    HAnchor = HorizontalAnchor.Right
                };
                itemsArea.Y -= 200;
                itemsArea.Height += 200;
                // Builds each item from rewards by index. Infinite lives show their minutes as a
                // duration, and any other reward shows its amount through common.MultiplyAmount.
                // The icon is drawn only once the item is on the stage.
                itemsContainer.CreateItemFunction = (itemIndex, args) =>
                {
                    var reward = rewards[itemIndex];
                    string amount = string.Empty;
                    if(reward.Reward is InfiniteLivesItemTimeData infiniteLives)
                    {
                        Time time = Time.FromMinutes(infiniteLives.Minutes);
                        amount = Root.Instance.Localization.FormatDuration(time, 1);
                    }
                    else
                    {
                        amount = Root.Instance.Localization.FormatString("common.MultiplyAmount", reward.Amount);    
                    }
                    var item = CreateCompensationItem(amount);
                    item.AddedToStage += ((s, a) => FlashTools.ShowReward(reward.Reward, item.icon, 9.5f, true));
                    return item;
                };
                // One list item per reward; the back arrow starts hidden while ShowArrows is on.
                itemsContainer.ItemCount = rewards.Count;
                itemsContainer.ShowArrows = true;
                itemsContainer.arrowBack.Visible = false;
            }
            else
            {
                itemsArea.Visible = false;
            }
            btnAccept.TouchTap += BtnAccept_TouchTap;
            // Subscribed on each stage entry and removed in OnRemovedFromStage, whereas the accept
            // tap handler is removed only when tapped.
            GameApplication.Instance.AppFocusLost += OnAppFocusLost;
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            GameApplication.Instance.AppFocusLost -= OnAppFocusLost;
        }

        private void OnAppFocusLost()
        {
            // Claim message automatically if popup is minimized
            if(claimOnMinimize && message != null)
            {
                // Claims the message by its id, then serializes all player save data so the claim
                // is written out at once.
                Root.GetGlobalComponent<Inbox>().ClaimMessage(message.id);
                Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }
        }

        private void BtnAccept_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is switched off and the handler removed before RemovePopup, so repeated taps
            // cannot remove the popup twice.
            MouseEnabled = MouseChildren = false;
            btnAccept.TouchTap -= BtnAccept_TouchTap;
            Root.Instance.RemovePopup(this);
        }

        private CompensationItem CreateCompensationItem(string amount)
        {
            // Only the amount label is set here; the reward icon is filled in by the AddedToStage
            // handler in CreateItemFunction.
            CompensationItem compItem = new CompensationItem();
            compItem.textAmount.Label = amount;
            return compItem;
        }
    }
}
