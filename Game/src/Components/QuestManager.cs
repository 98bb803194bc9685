/*
 * Tracks one ongoing quest per character and counts each character's finished quests, both kept in
 * the save data. Quests start when TryToStartQuests is called, for all unlocked characters or for
 * one. They also start when the event manager reports a newly unlocked character; OnStart
 * subscribes to that event and OnStop unsubscribes. A character's next quest is the chain entry
 * whose index equals its finished count, so each FinishQuest call advances the chain. Started,
 * fulfilled and finished quests are announced through the three events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Inventories;
using Game.Scripts.Events;
using Game.Scripts.Quests;
using Game.DataTables;
using Game.Rewards;
using Game.SaveData;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Tracking;


namespace Game.Components
{
    [Component("Components/QuestManager")]
    public class QuestManager : PermanentComponent<QuestManagerSaveData>, IFastAccess
    {
        private const string referencesCategory = "References";
        /// <summary>
        /// Built on first use, so OngoingQuestsRoot only needs to be set by then; when it is null,
        /// quest objects go under this component's own game object.
        /// </summary>
        public readonly Lazy<QuestFactory> QuestFactory;

        [Description(referencesCategory)]
        public GameObject OngoingQuestsRoot { get; set; }

        
        public IReadOnlyDictionary<string, Quest> OngoingQuests => this.SaveData.OngoingQuests;
        /// <summary>
        /// Adds up the per-character finished counts, so two characters with 3 and 1 finished
        /// quests give 4.
        /// </summary>
        public int SumOfFinishedQuests => this.SaveData.FinishedQuests.Sum(kv => kv.Value);

        public event Action<Scripts.Quests.Quest> OnQuestStarted;
        public event Action<Scripts.Quests.Quest> OnQuestFulfilled;
        public event Action<Scripts.Quests.Quest> OnQuestFinished;

        public Dictionary<string, int> FinishedQuests => this.SaveData.FinishedQuests;

        public bool LeftLastLevelByVictory { get; set; } = false;

        public QuestManager()
        {
            QuestFactory = new Lazy<QuestFactory>(() => new QuestFactory(this.OngoingQuestsRoot ?? this.GameObject));
            if (Log != null)
            {
                OnQuestStarted += q => { };
                OnQuestFulfilled += q => { };
                OnQuestFinished += q => { };
            }
        }
        
        public void TryToStartQuests()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            var unlockedCharacters =
                World.GetGlobalComponent<CharacterDataTable>()
                    .EnabledCharacters
                    .Where(c => c.IsUnlockedIn(inventory));
            
            foreach (var characterData in unlockedCharacters)
            {
                // Each unlocked, enabled character gets its own attempt; characters that already
                // have an ongoing quest are skipped inside the called method.
                this.TryToStartQuests(characterData.Id);
            }
        }
        
        public Quest TryToStartQuests(string characterId)
        {
            var questChainsDataTable = World.GetGlobalComponent<QuestsChainsDataTable>();
            
            // Starts nothing and returns null when quests are disabled, the character already has
            // an ongoing quest, or the character has no quest chain.
            if (World.GetGlobalComponent<Features>().AreQuestsEnabled && !this.SaveData.OngoingQuests.ContainsKey(characterId) && questChainsDataTable.QuestsChainsData.TryGetValue(characterId, out var questChainData))
            {
                // A missing entry leaves the count at 0, so the first quest of the chain is
                // chosen.
                this.SaveData.FinishedQuests.TryGetValue(characterId, out var questAmountToSkip);
                
                // The finished count indexes the next quest: with 2 finished, index 2, the third
                // entry, is chosen. Once every chain entry is done, ElementAtOrDefault yields null
                // and nothing starts.
                var questId = questChainData.Quests.ElementAtOrDefault(questAmountToSkip);
                if (!string.IsNullOrEmpty(questId))
                {
                    return this.StartQuest(characterId, questId);
                }
            }

            return null;
        }
        
        private Quest StartQuest(string characterId, string questId)
        {
            // Returns null without starting anything if the character already has an ongoing
            // quest; null is also returned if the factory cannot create the quest.
            this.SaveData.OngoingQuests.TryGetValue(characterId, out var quest);
            if (quest == null)
            {
                var qf = this.QuestFactory.Value;
                quest = qf.CreateInstance(characterId, questId);
                if (quest != null)
                {
                    // The quest's own fulfilment is forwarded as OnQuestFulfilled, carrying the
                    // quest.
                    quest.OnFulfilled += () => { this.OnQuestFulfilled?.Invoke(quest); };
                    this.SaveData.OngoingQuests[characterId] = quest;
                    this.OnQuestStarted?.Invoke(quest);
                }

                return quest;
            }
            return null;
        }
        
        public void FinishQuest(Quest quest)
        {
            // Both checks only log; the quest is finished and counted even when they fail.
            this.Log?.ErrorWhen(!this.SaveData.OngoingQuests.TryGetValue(quest.CharacterId, out var ongoingQuest) || ongoingQuest != quest, quest.CharacterId + "'s " + quest.QuestId + " quest could not be finished because a different quest " + ongoingQuest?.QuestId + " has been started (or not started at all)!");
            this.Log?.ErrorWhen(!quest.Fulfilled, quest.CharacterId + "'s " + quest.QuestId + " quest should not be finished if it has not been fulfilled before!");
            
            this.SaveData.FinishedQuests.TryGetValue(quest.CharacterId, out var questsFinishedAmount);
            // With no previous entry the count starts at 0, so the first finished quest stores 1,
            // and the same new count is reported as income_step.
            this.SaveData.FinishedQuests[quest.CharacterId] = questsFinishedAmount + 1;
            this.SaveData.OngoingQuests.Remove(quest.CharacterId);
            this.OnQuestFinished?.Invoke(quest);


            var trackingGtc = new CurrencyItemIncomeArgs
            {
                gold_earned = quest.QuestData.RewardAmount,
                income_criteria = GameTrackingComponent.IncomeCriteria.CHARACTER_QUEST_REWARD,
                income_source = GameTrackingComponent.IncomeSource.QUEST_COMPLETED,
                progress_index = TrackingHelperFunctions.GetPlayerProgress(),
                income_step = questsFinishedAmount + 1
            };
            World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(trackingGtc);
            
            //Only destroy the task if we are the ones who created it
            if (quest.GameObject.ChildrenCount == 0 && quest.GameObject.ComponentsCount == 1)
            {
                // The whole object is destroyed only when it holds nothing but this quest;
                // otherwise just the quest component is removed and the rest stays.
                quest.GameObject.Destroy();
            }
            else
            {
                quest.GameObject.RemoveComponent(quest);
            }
        }
        
        public override void OnStart()
        {
            // Runs before base.OnStart and destroys the game objects of the quests held in the
            // save data at that point.
            this.DestroyOngoingQuests();
            
            base.OnStart();

            //Duplicate collection to make enumeration safe
            foreach (var kv in this.SaveData.OngoingQuests.ToList())
            {
                var quest = kv.Value;

                // Quests present at start get the same fulfilment forwarding that StartQuest
                // attaches, then CheckChange is called on each.
                if (quest != null)
                {
                    quest.OnFulfilled += () => { this.OnQuestFulfilled?.Invoke(quest); };
                    quest.CheckChange();
                }
                else
                {
                    // Null entries are dropped so that character can start a new quest, since
                    // TryToStartQuests skips any character that has an entry.
                    this.SaveData.OngoingQuests.Remove(kv.Key);
                }
            }

            var ec = this.World.GetGlobalComponent<EventManager>();
            ec.OnCharacterUnlocked += this.OnCharacterUnlocked;
        }

        public override void OnStop()
        {
            var ec = this.World.GetGlobalComponent<EventManager>();
            ec.OnCharacterUnlocked -= this.OnCharacterUnlocked;
            
            base.OnStop();
        }

        private void OnCharacterUnlocked(DataTables.CharacterData obj)
        {
            this.TryToStartQuests(obj.Id);
        }

        private void DestroyOngoingQuests()
        {
            foreach (var kv in this.SaveData.OngoingQuests)
            {
                kv.Value.GameObject.Destroy();
            }
        }
    }
}
