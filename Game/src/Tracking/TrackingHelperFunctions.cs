/*
 * Static helpers that turn game state and string ids into the enum values and numbers that
 * tracking event fields carry. Several of them read global components from the running world at
 * call time (character, level, game logic, booster generator, local storage), so their results
 * reflect the moment of the call. String lookups that fail to match fall back to a fixed value,
 * such as ITEM_INVALID, NARRATIVE_INVALID, POI_INVALID, USE_SKILL or ENGLISH, except
 * GetTrackingCurrency, which returns null for an unmapped currency.
 */
using System;
using System.Collections.Generic;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Scripts;
using Game.Scripts.Conditions;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using static Game.Tracking.GameTrackingComponent;
using Currency = Game.Tracking.GameTrackingComponent.Currency;

namespace Game.Tracking
{
    public static class TrackingHelperFunctions
    {
        /// <summary>
        /// With no character manager, character or id, this returns C_MERLIN; an id that is present
        /// but not an ItemName name gives ITEM_INVALID through GetItemName.
        /// </summary>
        public static ItemName GetCurrentCharacter()
        {
            var playerData = GameApplication.Instance.World.GetGlobalComponent<CharacterManager>();
            var character = playerData?.Character;
            var characterId = character?.Data.Id;

            return characterId != null ? GetItemName(characterId) : ItemName.C_MERLIN;
        }

        public static ItemName GetItemName(string itemId)
        {
            // Case-insensitive, so "c_merlin" parses to C_MERLIN; Enum.TryParse also accepts
            // numeric text, so "5" parses to (ItemName)5.
            var isParsed = System.Enum.TryParse<ItemName>(itemId, true, out var itemName);
            return isParsed
                ? itemName
                : ItemName.ITEM_INVALID;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other string, null included, falls through to
        /// USE_SKILL, the same value "UseSkill" gives.
        /// </summary>
        public static QuestType GetQuestType(string questType)
        {
            switch (questType)
            {
                case "UseSkill":
                    return QuestType.USE_SKILL;
                case "WinLevelsUsingCharacter":
                    return QuestType.WIN_LEVELS;
                case "UseSkillOnSingleLevel":
                    return QuestType.USE_SKILL_SINGLE_LEVEL;
                case "CreatePowerupCombo":
                    return QuestType.CREATE_POWERUP_COMBO;
                case "GeneratePowerup":
                    return QuestType.CREATE_POWERUP;
            }

            return QuestType.USE_SKILL;
        }

        public static GameTrackingComponent.Narrative GetNarrative(string narrativeId)
        {
            // A null id becomes "", which never parses, so the result is NARRATIVE_INVALID.
            var isParsed = System.Enum.TryParse<GameTrackingComponent.Narrative>(narrativeId ?? "", true, out var narrative);
            return isParsed
                ? narrative
                : GameTrackingComponent.Narrative.NARRATIVE_INVALID;
        }

        public static PoiId GetPoiId(string poiId)
        {
            // As in GetNarrative, null or unmatched text yields POI_INVALID; parsing ignores case.
            var isParsed = System.Enum.TryParse<PoiId>(poiId ?? "", true, out var pointOfInterest);
            return isParsed
                ? pointOfInterest
                : PoiId.POI_INVALID;
        }

        /// <summary>
        /// While a main level is loaded this returns that level's number, e.g. 12 inside main level
        /// 12; in a post-progress level or with no current level it returns LevelsCompleted
        /// instead.
        /// </summary>
        public static int GetPlayerProgress()
        {
            var world = GameApplication.Instance.World;
            var levelManager = world.GetGlobalComponent<LevelManager>();

            var currentLevel = levelManager.CurrentLevel;
            return currentLevel != null && currentLevel.Type == LevelType.Main
                ? currentLevel.Number
                : levelManager.LevelsCompleted;
        }

        /// <summary>
        /// Returns 0 whenever the current level is missing or is not a post-progress level.
        /// </summary>
        public static int GetPostProgressIndex()
        {
            var levelManager = GameApplication.Instance.World.GetGlobalComponent<LevelManager>();

            var currentLevel = levelManager.CurrentLevel;
            return currentLevel != null && currentLevel.Type == LevelType.PostProgress
                ? currentLevel.Number
                : 0;
        }

        public static IncomeSource GetLevelCompletedIncomeSource()
        {
            var levelManager = GameApplication.Instance.World.GetGlobalComponent<LevelManager>();
            var currentLevel = levelManager.CurrentLevel;
            // Every case other than a current post-progress level, including no level at all,
            // counts as a normal level-complete reward.
            return currentLevel != null && currentLevel.Type == LevelType.PostProgress ? IncomeSource.POST_PROGRESS_LEVEL_COMPLETE_REWARD : IncomeSource.LEVEL_COMPLETE_REWARD;
        }

        /// <summary>
        /// Returns an empty list when GameLogic or its victory condition is missing; otherwise one
        /// entry per condition, in condition order.
        /// </summary>
        public static List<(int progress, ObjectiveStatus objectiveStatus)> GetObjectiveProgressAndState()
        {
            var goalsLogic = GameApplication.Instance.World.GetGlobalComponent<GameLogic>();
            var victoryCondition = goalsLogic?.VictoryCondition;

            var objectives = new List<(int objectiveProgress, ObjectiveStatus objectiveStatus)>();

            if (victoryCondition != null)
            {
                foreach (var condition in victoryCondition.Conditions)
                {
                    // Status here is only COMPLETED or FAILED: an unfulfilled condition is
                    // reported as FAILED even if the level is still running.
                    objectives.Add((condition.Progress, condition.Fulfilled ? ObjectiveStatus.COMPLETED : ObjectiveStatus.FAILED));
                }
            }

            return objectives;
        }

        /// <summary>
        /// Ids that do not parse to an ItemName are dropped, so the result can be shorter than
        /// GeneratedBoosters.
        /// </summary>
        public static List<ItemName> GetGeneratedBoosters()
        {
            var boosterGenerator = GameApplication.Instance.World.GetGlobalComponent<BoosterGenerator>();
            if (boosterGenerator == null)
            {
                return new List<ItemName>();
            }

            var boostersCreated = new List<ItemName>();
            foreach (var booster in boosterGenerator.GeneratedBoosters)
            {
                var isParsed = System.Enum.TryParse(booster.Id, true, out ItemName boosterName);
                if (isParsed)
                {
                    boostersCreated.Add(boosterName);
                }
            }

            return boostersCreated;
        }

        /// <summary>
        /// CurrencyType values not listed here, such as Invalid, map to null, so callers must check
        /// HasValue.
        /// </summary>
        public static Currency? GetTrackingCurrency(CurrencyType currency)
        {
            switch (currency)
            {
                case CurrencyType.Gold:
                    return Currency.HARD_CURRENCY;
                case CurrencyType.Life:
                    return Currency.SOFT_CURRENCY_1;
                case CurrencyType.ActionPoint:
                    return Currency.SOFT_CURRENCY_2;
                case CurrencyType.SideProgressEventLife:
                    return Currency.SOFT_CURRENCY_3;
                case CurrencyType.LevelChallengeLife:
                    return Currency.SOFT_CURRENCY_5;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Costs 1 to 5 map one-to-one; any other cost, e.g. 0 or 6, falls back to
        /// NARRATIVEACTION1.
        /// </summary>
        public static ItemName GetNarrativeItemNameByActionPointCost(int actionPointCost)
        {
            switch (actionPointCost)
            {
                case 1:
                    return ItemName.NARRATIVEACTION1;
                case 2:
                    return ItemName.NARRATIVEACTION2;
                case 3:
                    return ItemName.NARRATIVEACTION3;
                case 4:
                    return ItemName.NARRATIVEACTION4;
                case 5:
                    return ItemName.NARRATIVEACTION5;
                default:
                    return ItemName.NARRATIVEACTION1;
            }
        }

        public static GameLanguage GetGameLanguage()
        {
            // The stored code is lowercased before matching, so "DE" gives GERMAN; a missing
            // storage or key leaves null, which reaches the default.
            var language = GameApplication.Instance.World.GetLocalStorage()?.Get<string>("language")?.ToLower();
            switch (language)
            {
                case "en":
                    return GameLanguage.ENGLISH;
                case "de":
                    return GameLanguage.GERMAN;
                case "es":
                    return GameLanguage.SPANISH;
                case "fr":
                    return GameLanguage.FRENCH;
                case "it":
                    return GameLanguage.ITALIAN;
                case "ja":
                    return GameLanguage.JAPANESE;
                case "ko":
                    return GameLanguage.KOREAN;
                case "ru":
                    return GameLanguage.RUSSIAN;
                case "tr":
                    return GameLanguage.TURKISH;
                case "zh":
                    return GameLanguage.CHINESE_SIMPLIFIED;
                case "zt":
                    return GameLanguage.CHINESE_TRADITIONAL;
                // Portuguese matches only the full "pt-br" code; plain "pt" or any unknown code
                // falls to ENGLISH.
                case "pt-br":
                    return GameLanguage.PORTUGUESE;
                default: return GameLanguage.ENGLISH;
            }
        }
    }
}
