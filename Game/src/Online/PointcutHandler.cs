/*
 * Turns incoming JSON notices into queued PointcutData entries and raises OnPointcutArrived after
 * each one. Compensation notices grant every listed gift at once, record tracking data for gifts
 * the reward system accepts, and save player data; announcements only queue their text as a
 * welcome screen. Consumers should check HasAnyUncheckedPointcuts before GetSavedPointcut, because
 * Dequeue throws on an empty queue.
 */
using Game.Components;
using Game.Rewards;
using Game.Tracking;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Online
{
    public class PointcutHandler : Ixtarex.Engine.Component
    {
        public event Action OnPointcutArrived;

        private Queue<PointcutData> pointcutData = new Queue<PointcutData>();

        public PointcutData GetSavedPointcut()
        {
            return pointcutData.Dequeue();
        }

        public bool HasAnyUncheckedPointcuts()
        {
            return pointcutData.Any();
        }

        public void HandlePointcuts(NetworkMessage msg)
        {
            // The cast throws unless the message is a MessageJsonParam.
            MessageJsonParam msgJsonParam = (MessageJsonParam)msg;

            // A missing or false "announcement" flag means the notice is a compensation.
            bool isCompensation = !msgJsonParam.Value.SafeGetBool("announcement", false);
            string mail = "";
            if (isCompensation)
            {
                List<QuantifiedReward> pointcutRewards = new List<QuantifiedReward>();
                JToken gifts = msgJsonParam.Value["gifts"];
                foreach (JToken gift in gifts)
                {
                    // Missing fields default to an empty item name and a quantity of 0.
                    string itemName = gift.SafeGetString("item", "");
                    int itemQuantity = gift.SafeGetInt("quantity", 0);
                    TrackAndClaimGift(pointcutRewards, itemName, itemQuantity);
                }

                mail = msgJsonParam.Value.SafeGetString("msg", "");

                pointcutData.Enqueue(new PointcutData(pointcutRewards, mail, PointcutType.COMPENSATION));
            }
            else
            {
                mail = msgJsonParam.Value.SafeGetString("msg", "");
                pointcutData.Enqueue(new PointcutData(null, mail, PointcutType.WELCOMESCREEN));
            }

            OnPointcutArrived?.Invoke();
        }

        /// <summary>
        /// Adds the parsed reward to the list whether or not the grant succeeds; tracking runs only
        /// on a successful grant, while player data is saved in both cases.
        /// </summary>
        public void TrackAndClaimGift(List<QuantifiedReward> rewards, string itemName, int itemQuantity)
        {
            var reward = World.GetGlobalComponent<RewardFacade>().Parse(itemName);

            var q = new QuantifiedReward(reward, itemQuantity, false);
            rewards.Add(q);

            if (World.GetGlobalComponent<RewardFacade>().Add(q))
            {
                GameTrackingComponent.ItemName value = default(GameTrackingComponent.ItemName);
                // An id with no matching tracking name, compared case-insensitively, leaves the
                // default value, and the grant is still tracked.
                Enum.TryParse(reward.Id, true, out value);

                var trackArg = new Game.Tracking.DataClasses.CurrencyItemIncomeArgs();
                trackArg.item_name01 = value;
                trackArg.item_amount01 = q.Amount;
                trackArg.progress_index = TrackingHelperFunctions.GetPlayerProgress();
                trackArg.income_source = GameTrackingComponent.IncomeSource.CRM_REWARD;
                trackArg.income_criteria = GameTrackingComponent.IncomeCriteria.CRM_COMPENSATION;
                World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(trackArg);
            }
            World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
        }
    }
}
