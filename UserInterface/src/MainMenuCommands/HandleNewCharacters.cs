/*
 * Works out which character the player has newly earned and grants it. A level-gated limited
 * character is looked for first. Failing that, a photo-wall reward is chosen whose required
 * narrative photos have all been collected. CanExecute runs the same lookup. ExecuteAsync presents
 * the character through ShowNewCharacter, then adds it to the inventory and reports a narrative
 * income event. With the debug flag set, presentation is skipped and every currently eligible
 * character is granted in one loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Items;
using Game.Narrative;
using Game.PhotoWall;
using Game.SaveData;
using Game.Tracking;
using Game.Tracking.DataClasses;
using JetBrains.Annotations;
using System.Reactive;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Ixtarex.Engine;
using UserInterface.Commands;
using UserInterface.Utils;

namespace UserInterface.MainMenuCommands
{
    public class HandleNewCharacters : AsyncCommand
    {
        /// <summary>
        /// Debug toggle shown under the "Inventory" category; when true, ExecuteAsync grants
        /// characters without running the ShowNewCharacter screen.
        /// </summary>
        [Debug("Inventory")]
        public static bool DisableGetCharacter { get; set; } = false;

        private readonly ShowNewCharacter showNewCharacter;

        public HandleNewCharacters(ShowNewCharacter showNewCharacter)
        {
            this.showNewCharacter = showNewCharacter ?? throw new ArgumentNullException(nameof(showNewCharacter));
        }

        public override bool CanExecute()
        {
            // ExecuteAsync repeats this lookup with the same inputs instead of reusing this
            // result, so the character granted is whatever qualifies at execution time.
            var rewardedCharacter = GetUnlockedCharacter(Root.GetGlobalComponent<PlayerSave>().LevelsCompleted, 
                    Root.GetGlobalComponent<NarrativeMode>().SaveData.NarrativePhotos.Keys);

            return rewardedCharacter != null;
        }

        public override async Task ExecuteAsync()
        {
            var playerSave = Root.GetGlobalComponent<PlayerSave>();
            var narrativeMode = Root.GetGlobalComponent<NarrativeMode>();

            CharacterData rewardedCharacter = GetUnlockedCharacter(playerSave.LevelsCompleted, narrativeMode.SaveData.NarrativePhotos.Keys);

            if (!DisableGetCharacter)
            {
                var parameter = new ShowNewCharacter.Parameters { Character = rewardedCharacter };
                // Awaited first, so the character is only added to the inventory and tracked after
                // the presentation command completes.
                await showNewCharacter.ExecuteAsync(parameter);

                Root.Instance.Inventory.AddItem(rewardedCharacter, 1);
                Track(rewardedCharacter);
            }
            else
            {
                // The loop ends when the lookup returns null, which relies on each added character
                // being reported by IsUnlockedIn on the next pass so it is not picked again.
                while (rewardedCharacter != null)
                {
                    Root.Instance.Inventory.AddItem(rewardedCharacter, 1);
                    Track(rewardedCharacter);
                    rewardedCharacter = GetUnlockedCharacter(playerSave.LevelsCompleted, narrativeMode.SaveData.NarrativePhotos.Keys);
                }

                FlashTools.DisableUiInput(false);
            }
        }

        /// <summary>
        /// Reports a one-item income event for the character, with narrative as both criteria and
        /// source and the player's current progress index attached.
        /// </summary>
        private static void Track(CharacterData rewardedCharacter)
        {
            var incomeItem = new CurrencyItemIncomeArgs
            {
                item_name01 = TrackingHelperFunctions.GetItemName(rewardedCharacter.Id),
                item_amount01 = 1,
                income_criteria = GameTrackingComponent.IncomeCriteria.Narrative,
                income_source = GameTrackingComponent.IncomeSource.Narrative,
                progress_index = TrackingHelperFunctions.GetPlayerProgress()
            };

            Root.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(incomeItem);
        }

        [CanBeNull]
        public static CharacterData GetUnlockedCharacter(int levelsCompleted, IEnumerable<string> photos)
        {
            //Characters - Go through all live characters. 
            CharacterData limitedCharacterToReturn = Root.GetGlobalComponent<CharacterDataTable>().EnabledCharacters
                                                .Where(ch => ch.UnlockLevel > 0 && //Is a limited character
                                                             ch.UnlockLevel <= levelsCompleted && //Level requirements is complete
                                                             !ch.IsUnlockedIn(Root.Instance.Inventory)) //Character is not already unlocked
                                                .OrderBy(ch => ch.UnlockLevel) //Order by level.
                                                .FirstOrDefault(); //Get the first.

            // Narrative rewards are only considered when no level-gated character qualifies.
            if (limitedCharacterToReturn == null)
            {
                //Characters From Narrative
                var progression = Root.GetGlobalComponent<Progression>();
                // The segment table is fetched once and reused for every photo-wall entry below.
                var segments = Root.GetGlobalComponent<PhotoWallDataTable>().GetTable<Ixtarex.Engine.TableLoader.GenericListTable<PhotoWallSegmentData>>("PhotoWallSegments");

                foreach (var location in Root.GetGlobalComponent<Campaign>().Locations)
                {
                    // Each location has its own table named after its id; locations without a
                    // table are skipped.
                    var photoWallTable = Root.GetGlobalComponent<PhotoWallDataTable>().GetTable<Ixtarex.Engine.TableLoader.GenericListTable<PhotoWallLocationData>>($"PhotoWall_{location.Id}");
                    if (photoWallTable == null) { continue; }

                    foreach (var pwd in photoWallTable)
                    {
                        var rewardPool = new PhotoWallSegmentReward(pwd.RewardPool);

                        // Entries whose reward image does not parse to a CharacterData are
                        // skipped, as are characters already unlocked.
                        if (!(InventoryItemParser.FromStr(rewardPool.ImageData.ImageName) is CharacterData unlockedCharacter)) { continue; }
                        if (unlockedCharacter.IsUnlockedIn(Root.Instance.Inventory)) { continue; }

                        // Lazily collects, for every segment row with this entry's segment id, the
                        // narrative id of the story built from that row's POI.
                        var requiredNarratives = segments.Where(segData => segData.SegmentId == pwd.SegmentId)
                                                            .Select(segData => progression.CreateStory(segData.POI).NarrativeId);

                        // All returns true on an empty sequence, so an entry whose segment has no
                        // rows qualifies at once. The first qualifying entry in location order
                        // wins.
                        if (!requiredNarratives.All(x => photos.Contains(x))) { continue; }
                        return unlockedCharacter;
                    }
                }
            }

            return limitedCharacterToReturn;
        }

        [CanBeNull]
        public static CharacterData GetNextLockedCharacter(int levelsCompleted)
        {
            // Unlike GetUnlockedCharacter, this keeps characters whose UnlockLevel is at least
            // levelsCompleted, so it looks ahead. With levelsCompleted 12 and unowned characters
            // at 10, 15 and 20, the level 10 one is excluded and selection is by UnlockLevel among
            // 15 and 20. A character at exactly 12 passes both filters.
            CharacterData limitedCharacterToReturn = Root.GetGlobalComponent<CharacterDataTable>()
                                                        .EnabledCharacters
                                                        .Where(ch => ch.UnlockLevel > 0 && ch.UnlockLevel >= levelsCompleted && !ch.IsUnlockedIn(Root.Instance.Inventory))
                                                        .MinByOrDefault(ch => ch.UnlockLevel);

            
            return limitedCharacterToReturn;
        }
    }
}
