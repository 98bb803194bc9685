/*
 * Shared base for character quests: subclasses supply a type name, a target and committed
 * progress, and may report a larger PossibleProgress for progress not yet committed. QuestData is
 * looked up in the global quests table by QuestId on every access. Subclasses call CheckChange
 * after changing progress; it raises OnProgressChanged and OnFulfilled and sends a tracking event
 * through TrackQuest, which can also be called directly to report a reset. Under opt-in
 * serialization only QuestId and CharacterId are marked here, so Fulfilled and lastProgress start
 * fresh on each instance.
 */
using System;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.DataTables.Quests;
using Game.Levels;
using Game.Tracking;
using Game.Tracking.DataClasses;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Game.Scripts.Quests
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Quest : global::Ixtarex.Engine.Component
    {
        public const string k_QuestId = "QuestId";

        public const string k_CharacterId = "CharacterId";

        [JsonProperty("QuestId")]
        public string QuestId { get; }

        [JsonProperty("CharacterId")]
        public string CharacterId { get; }

        public QuestData QuestData => World.GetGlobalComponent<QuestsDataTable>().Quests[QuestId];

        public bool Fulfilled { get; private set; }

        public abstract string QuestType { get; }

        public global::Ixtarex.Engine.LocId QuestTypeLocId { get => "QuestTypes." + QuestType + World.GetGlobalComponent<GameLocalizationComponent>().PluralSuffix(TargetAmount); }

        public abstract int TargetAmount { get; }

        public abstract int Progress { get; }

        public virtual int PossibleProgress { get => Progress; }

        public int ProgressClamped { get => global::Ixtarex.Engine.GameMath.Min(Progress, TargetAmount); }

        public int PossibleProgressClamped { get => global::Ixtarex.Engine.GameMath.Min(PossibleProgress, TargetAmount); }

        /// <summary>
        /// True while buffered progress would raise the clamped value; for example, Progress 2,
        /// PossibleProgress 4 and a target of 3 give 3 &gt; 2.
        /// </summary>
        public bool HasAdvance { get => PossibleProgressClamped > ProgressClamped; }

        /// <summary>
        /// Progress seen at the last CheckChange; it starts at 0, so the first check reports any
        /// nonzero progress as a change.
        /// </summary>
        private int lastProgress;

        public event Action OnProgressChanged;

        public event Action OnFulfilled;

        protected Quest(string characterId, string questId)
        {
            QuestId = questId;
            CharacterId = characterId;
        }

        /// <summary>
        /// Once Fulfilled is set, later calls only return true, so OnFulfilled fires at most once
        /// per instance.
        /// </summary>
        internal bool CheckChange(int numberOfTries = 0)
        {
            if (!Fulfilled)
            {
                var progressChanged = false;
                if (Progress != lastProgress)
                {
                    OnProgressChanged?.Invoke();
                    lastProgress = Progress;
                    progressChanged = true;
                }

                // Fulfilled is set before tracking so that TrackQuest reports QUEST_COMPLETE
                // rather than PARTIAL_PROGRESS for the finishing step.
                var isFulfilled = Progress >= TargetAmount;
                if (isFulfilled)
                {
                    Fulfilled = true;
                    OnFulfilled?.Invoke();
                }

                // Nothing is tracked while the component isn't started or when progress didn't
                // change.
                if (Started && progressChanged)
                {
                    TrackQuest(numberOfTries: numberOfTries);
                }
            }

            return Fulfilled;
        }

        protected bool IsCharacterActive()
        {
            var charMan = World.GetGlobalComponent<CharacterManager>();
            var charData = charMan?.Character?.Data;
            return charData?.Id == CharacterId;
        }

        protected void TrackQuest(bool progressReset = false, int numberOfTries = 0)
        {
            var questManager = World.GetGlobalComponent<QuestManager>();
            var levelManager = World.GetGlobalComponent<LevelManager>();

            // If the character has no entry, TryGetValue leaves the default, so the reported quest
            // number is 1.
            questManager.FinishedQuests.TryGetValue(CharacterId, out var finishedQuests);

            // Outside a level, the level id comes from the last main level's data.
            var characterQuestArgs = new CharacterQuestArgs
            {
                character      = TrackingHelperFunctions.GetItemName(CharacterId),
                level_id       = (levelManager.CurrentLevel?.Data ?? levelManager.GetLastLevelData(LevelType.Main)).TrackingID,
                quest_number   = finishedQuests + 1,
                quest_type     = TrackingHelperFunctions.GetQuestType(QuestType),
                progress_amount = Progress,
                number_of_tries = numberOfTries
            };

            // A reset outranks completion, which outranks partial progress.
            if (progressReset)
            {
                characterQuestArgs.quest_status = GameTrackingComponent.QuestStatus.QUEST_PROGRESS_RESET;
            } else if (Fulfilled)
            {
                characterQuestArgs.quest_status = GameTrackingComponent.QuestStatus.QUEST_COMPLETE;
            }
            else
            {
                characterQuestArgs.quest_status = GameTrackingComponent.QuestStatus.PARTIAL_PROGRESS;
            }
        
            World.GetGlobalComponent<GameTrackingComponent>().CharacterQuest(characterQuestArgs);
        }
    }
}
