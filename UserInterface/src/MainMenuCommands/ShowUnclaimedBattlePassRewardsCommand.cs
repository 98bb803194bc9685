/*
 * Presents battle pass end rewards that were claimed but not yet shown, one screen per execution.
 * Characters among those rewards move into a queue and get a screen each, while the remaining
 * rewards share one summary screen and are then cleared. Repeated executions show the summary
 * first and then each queued character in turn.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.DataTables;
using Game.Rewards;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.Tutorials;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;
using UserInterface.Screens.RewardSummaries;
using SEMComponent = Game.SocialEvents.SEMComponent;

namespace UserInterface.MainMenuCommands
{
    public class ShowUnclaimedBattlePassRewardsCommand : Command
    {
        [Debug("Popup")]
        public static bool ForceClaimRewards { get; set; } = false;

        /// <summary>
        /// Characters split out of the end rewards and waiting for their own screen; the queue
        /// persists between executions.
        /// </summary>
        private Queue<CharacterData> unclaimedCharacters = new Queue<CharacterData>();

        private BattlePassDataProvider BattlePassData =>
            Root.GetGlobalComponent<BattlePassDataProvider>();

        public override bool CanExecute()
        {
            return ForceClaimRewards || unclaimedCharacters.Any() || BattlePassData.ClaimedEndRewards.Any();
        }

        public override void Execute()
        {
            ForceClaimRewards = false;
            // Example: the rewards [coins, character A, character B] leave [coins] in the list and
            // queue A, then B. This run shows coins, and the next two runs show A and then B. If
            // only characters were claimed, the list ends up empty and the first character is
            // shown in this same run.
            FilterCharactersIfAny(BattlePassData.ClaimedEndRewards);
            RewardScreen screen = null;
            if(BattlePassData.ClaimedEndRewards.Any())
            {
                screen = RewardScreenFactory.CreateFromData(new Data
                {
                    EntryId = null,
                    Rewards = BattlePassData.ClaimedEndRewards.ToList(),
                    TitleId = "UI.ClaimUnclaimedRewards"
                });
                // Cleared so the same rewards are not shown again and CanExecute can turn false.
                BattlePassData.ClaimedEndRewards.Clear();
            }
            else if(unclaimedCharacters.Any())
            {
                screen = new GetCharacter(unclaimedCharacters.Dequeue());
            }
            else
            {
                // no unclaimed rewards
            }
            
            if(screen != null)
            {
                Root.Instance.MenuStack.Push(screen);
            }
        }

        private void FilterCharactersIfAny(List<QuantifiedReward> rewards)
        {
            // RemoveAll takes characters out of the list in place and queues them in list order.
            rewards.RemoveAll(r =>
            {
                if(r.Reward is CharacterData character)
                {
                    unclaimedCharacters.Enqueue(character);
                    return true;
                }

                return false;
            });
        }
    }
}
