/*
 * Turns the first gift message in the system inbox into a compensation popup that the player
 * claims. CanExecute does the work: it reorders each gift message's entries by command, reports
 * every entry except GiftLM to tracking, collects item rewards for the popup and wires the accept
 * button to claim the message. Execute then pushes that prepared popup and clears the field, so
 * the two must be called in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Online;
using Game.Rewards;
using Game.SaveData;
using Game.Tracking;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class HandleTunaGiftCompensation : Command
    {
        /// <summary>
        /// Built by CanExecute and consumed once by Execute, which resets it to null.
        /// </summary>
        private Compensation compensationPopup;

        private static readonly TunaGiftCommand[] autoClaimGiftTypes = { TunaGiftCommand.Hard, TunaGiftCommand.Ap };

        private static readonly TunaGiftCommand[] popupGiftTypes = {TunaGiftCommand.Item, TunaGiftCommand.Hearts, TunaGiftCommand.Soft};

        public override bool CanExecute()
        {
	        Inbox inbox = Root.GetGlobalComponent<Inbox>();
            
            // Only messages of type Gift are kept and cast to TunaInboxMessage; if the inbox
            // component is missing, the null-conditional leaves tunaGifts null and the method
            // returns false.
            List<TunaInboxMessage> tunaGifts = inbox?.SystemInbox
	            .Where(m => m.msgType == InboxMessageType.Gift)
	            .Cast<TunaInboxMessage>()
	            .ToList();
            
            // Each message's gifts dictionary is rebuilt by inserting its entries in
            // TunaGiftCommand order, so tracking and rewards follow command order rather than the
            // order received.
            tunaGifts?.ForEach(ib => ib.gifts = ib.gifts.OrderBy(m => TunaInboxMessage.GetCommand(m)).ToDictionary(m => m.Key, m => m.Value));
            
            if(tunaGifts?.Count > 0)
            {
	            // Only one message is handled per call: the loop returns right after building the
	            // first popup, leaving any other gift messages for later calls.
	            foreach(TunaInboxMessage message in tunaGifts)
	            {
		            List<QuantifiedReward> rewards = new List<QuantifiedReward>();
		            RewardFacade rewardFacade = Root.GetGlobalComponent<RewardFacade>();
            
		            // GiftLM entries are skipped entirely, neither tracked nor rewarded.
		            foreach(KeyValuePair<string, long> gift in message.gifts.Where(g=> TunaInboxMessage.GetCommand(g) != TunaGiftCommand.GiftLM))
		            {
			            TunaGiftCommand giftType = TunaInboxMessage.GetCommand(gift);
			            TrackTunaGift(gift, giftType);

			            // Only Item gifts become popup rewards, and the lottery_token and
			            // random_booster_token items are left out; other commands are tracked but
			            // not shown here.
			            if(giftType == TunaGiftCommand.Item && TunaInboxMessage.GetItem(gift) != "lottery_token" && TunaInboxMessage.GetItem(gift) != "random_booster_token")
			            {
				            rewards.Add(new QuantifiedReward(rewardFacade?.Parse(TunaInboxMessage.GetItem(gift)), (int)gift.Value));
			            }
		            }
		            
		            compensationPopup = new Compensation(rewards, message, false);
		            // Claiming happens only when the player taps accept, not when the popup is
		            // built.
		            compensationPopup.btnAccept.TouchTap += (_, __) => inbox.ClaimMessage(message.id);
		            compensationPopup.btnAccept.Label = Root.Instance.Localization.FormatString("UI.Claim");
		            
		            return true;
	            }
            }

            return false;
        }

        public override void Execute()
        {
            Root.Instance.PushPopup(compensationPopup);
            compensationPopup = null;
        }
        
        /// <summary>
        /// Reports one gift entry to tracking as a customer_care message, splitting its amount into
        /// hard currency, soft currency, action points or other items.
        /// </summary>
        private void TrackTunaGift(KeyValuePair<string, long> gift, TunaGiftCommand giftType)
        {
	        string item = TunaInboxMessage.GetItem(gift);
	         // Zero means the item string did not parse into an ItemName (the parse ignores case
	         // and leaves zero on failure); then Hard and Soft commands fall back to their
	         // localization names and other commands keep zero.
	         GameTrackingComponent.ItemName itemName = 0;
	         System.Enum.TryParse(item, true, out itemName);

	         if(itemName == 0)
	         {
		         switch(giftType)
		         {
			         case TunaGiftCommand.Hard :
				         itemName = GameTrackingComponent.ItemName.LocalizationUIPremiumMoney;
				         break;
			         case TunaGiftCommand.Soft:
				         itemName = GameTrackingComponent.ItemName.LocalizationUIMoney;
				         break;
		         }
	         }
	         
            int hardCurrency = 0;
            int softCurrency = 0;
            int actionPoints = 0;
            int otherItems = 0;

            // Only Item gifts carry an amount; for every other command all counts stay zero and
            // only the item name is reported.
            if (giftType == TunaGiftCommand.Item)
            {
	            otherItems = (int)gift.Value;
	            
	            // Three specific ItemName values move the amount out of otherItems into one
	            // currency column; e.g. an Item gift of 50 with the first value reports
	            // hardCurrency 50 and otherItems 0.
	            if ((int)itemName == 357233)
	            {
		            hardCurrency = (int)gift.Value;
		            otherItems = 0;
	            }
	            
	            if ((int)itemName == 357235)
	            {
		            softCurrency = (int)gift.Value;
		            otherItems = 0;
	            }
	            
	            if ((int)itemName == 357234)
	            {
		            actionPoints = (int)gift.Value;
		            otherItems = 0;
	            }
            }
	         
            GameTrackingComponent trackingManager = Root.GetGlobalComponent<GameTrackingComponent>();
            trackingManager.HermesMessageReceivedEvent("customer_care", hardCurrency, otherItems, itemName, softCurrency, actionPoints, 0);
        }
    }
}
