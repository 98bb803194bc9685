/*
 * Loads game-wide settings from the table named "Config" as a single ConfigData object and exposes
 * it through the Config property. On each refresh, OnTableRefreshed lets the base class run first,
 * assigns Config from that table and then calls Validate on the result. ConfigData holds flags,
 * level thresholds, counts and timings as properties. All but
 * NotificationPopUpAfterCharacterUnlock have private or internal setters, so they are read-only
 * outside this class or this assembly.
 */
using Game.Tutorials;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;
using Ixtarex.Aspects;

namespace Game.DataTables
{
	public class ConfigDataTable : CrmTableComponent, IFastAccess
    {
        /// <summary>
        /// Settings holder filled from the Config table. Before any value is assigned,
        /// EnableCharacterFilter and EnableMapDarkening start true, IsSingularEnabled and
        /// EnableTimeHack start false, AvailableLevels starts null, and the rest start at their
        /// type defaults.
        /// </summary>
        public class ConfigData
        {
            public bool EnableCharacterFilter { get; private set; } = true;
            public int LastActionPointReminderLevel { get; private set; }

            public string LastActionPointReminderStory { get; private set; }

            public int ABTest_HardTutorial_B { get; private set; }

            public int QuestUnlockLevel { get; private set; }

            public float ConnectionTimeoutInSeconds { get; private set; }

            public bool IsSingularEnabled { get; private set; } = false;

            public bool SkipExtraStepInGameplayTuto { get; private set; }

            public bool SkipExtraStepInPowerupTuto { get; private set; }

            public bool ShowCharactersBeforeUnlock { get; private set; }

            /// <summary>
            /// A nullable int, so null is a state separate from 0, and null is its starting value.
            /// </summary>
            public int? AvailableLevels { get; private set; } = null;

            public string LastAvailableNarrative { get; private set; }

			/// <summary>
			/// The only property here with a public setter, so any caller can replace the list
			/// after loading.
			/// </summary>
			public List<string> NotificationPopUpAfterCharacterUnlock { get; set; }

            public bool EnableMapDarkening { get; private set; } = true;

            public bool EnableTimeHack { get; private set; } = false;

            public int NotificationPopUpAmountAtOutOfLife { get; private set; }

            public int NotificationPopUpAmountDailyReward { get; private set; }

            public int LocalNotificationStartTime { get; private set; }

            public int LocalNotificationStopTime { get; private set; }

            public uint DailyRewardRequiredLevel { get; private set; }

            public uint ShopRequiredLevel { get; private set; }

            public uint LotteryWheelRequiredLevel { get; private set; }

            public int RandomBoosterUnlockLevel { get; private set; }

            public int InterstitialUnlockLevel { get; private set; }

            public int ShowRateGamePopUp { get; private set; }

            public int RateGameMaxCount { get; private set; }

            public int CleanupEventAfterEndInDays { get; private set; }

            public bool EnableWhatsNewPopup { get; private set; }

            public bool StopWhenInterupted { get; private set; }

            public double TolleranceInMillis { get; private set; }

            public double TimeStepInMillis { get; private set; }

            public int FinishTutorialFailSafe { get; private set; }

            /// <summary>
            /// Level requirement for WinStreak Type event
            /// </summary>
            public int WinStreakEventRequiredLevel { get; private set; }

            /// <summary>
            /// Level requirement for Progress Type event
            /// </summary>
            public int ProgressEventRequiredLevel { get; private set; }

            /// <summary>
            /// Level requirement for Collection Type event
            /// </summary>
            public int CollectionEventRequiredLevel { get; private set; }

            public bool UseOriginalSkillDisplay { get; private set; }

			/// <summary>
			/// Determines when a player is prompted to purchase booster
			/// </summary>
			public int BuyBoosterReminderLevelFailedCount { get; private set;}

            /// <summary>
            /// This property and those below use internal setters, so other code in the same
            /// assembly can change them after loading.
            /// </summary>
            public long AvailableActionPointCost { get; internal set; }

            public bool LimitTeasers { get; internal set; }

            public int NameChangeAllowedInTimePeriod { get; internal set; }

            public int NameChangeHoursLimit { get; internal set; }

            public int LeaderboardQueryMinutes { get; internal set; }

            public int NotificationPopupFatigueHours { get; internal set; }
        }

        /// <summary>
        /// Reassigned on every refresh; a ConfigData reference taken earlier is not updated by this
        /// assignment.
        /// </summary>
        public ConfigData Config { get; private set; }

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();
            Config = GetTable<ClassTable<ConfigData>>("Config").Table;
            // Validate reads Config, so it must run after the assignment; on a first refresh,
            // running it earlier would see null.
            Validate();
        }

        private void Validate()
        {
            bool hasReminderLevel = Config.LastActionPointReminderLevel!=0;
            bool hasReminderStory = !string.IsNullOrEmpty(Config.LastActionPointReminderStory);

            if(hasReminderLevel && hasReminderStory)
            {

            }

            System.Enum.TryParse(Config.ABTest_HardTutorial_B.ToString(), out TutorialABTestVersion abTestVersion);

        }
	}
}
