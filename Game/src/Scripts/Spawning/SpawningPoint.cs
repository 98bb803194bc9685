/*
 * Spawns new board pieces from a point on the level. Each Generate call first tries one of up to
 * three special-item settings and, if none may spawn, falls back to a weighted pick from
 * TileTypesToSpawn, taking the object from SpawnPool or creating it from its template file.
 * Special-item spawning is gated by two counters held in the component: specialItemSpawnDelay
 * counts down once per blocked generation attempt, while specialItemMoveDelay is drawn from
 * SpawnAfterMoveAmount and counts down on each EventManager OnMoved event. OnStart must run before
 * generating, because it fetches the global StagedLevel, ItemDataTable and
 * DynamicSpecialItemGenerator and seeds the counters. Collider trigger events keep TilesInside in
 * step with the tiles overlapping the point, and the IFastAccess members read and write fields by
 * integer token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TileGenerators;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Game.Scripts.Spawning
{
    [Component("Scripts/Spawning/Spawning Point", false)]
    public class SpawningPoint : Component, IFastAccess
    {
        /// <summary>
        /// Exact names that UseItemWithHP rewrites into an HP-numbered variant. Each one contains
        /// "HP", which ItemNameSplitter needs in order to find its split point.
        /// </summary>
        public static string[] ItemsWithHealth = new[]
        {
            "JellyHexHPJoker", "RubbleHP","RopeItemHPJokerTile","RopeItemHPJokerButterfly","RopeItemHPJokerPuffyFish","AmberHPJokerTile","AmberHPJokerButterfly","AmberHPJokerPuffyFish"
        };
        
        private bool considerItemsInContainers = false;
        
        #region --- Spawn Settings ---
        
        /// <summary>
        /// Used by the Category attributes below to group properties, as System.ComponentModel
        /// categories do in a property grid.
        /// </summary>
        private const string kReferencesCategory = "References";
        private const string kSpawningCategory = "Spawning";

        /// <summary>
        /// One weighted entry for GenerateTileName. An entry with weight 2 is passed to
        /// WeightedPick with twice the weight of an entry with weight 1.
        /// </summary>
        public class TileSettings
        {
            [AllowNull(false)]
            public string TileType { get; set; }

            public int Weight { get; set; } = 1;
        }

        /// <summary>
        /// Configuration for one special-item slot. It is read by GetSpecialItemSettings,
        /// CheckSpecialItemConditions, CalculateMoveDelay and OnStart.
        /// </summary>
        public class SpecialItemSettings
        {
            [AllowNull(false)]
            public string SpecialItemType { get; set; } = default;

            public string ContainedSpecialItem { get; set; } = default;

            public string AttachmentItem { get; set; } = default;
            
            //After this amount of moves other items can spawn (moves between delay)
            public int InitialSpawnDelay { get; set; } = 0;
            
            // Generate after how many moves
            public Range<int> SpawnAfterMoveAmount { get; set; } = new Range<int>(1, 1);
            
            // Generate if there is not enough items on the board
            public Range<int> LimitAmountOnBoard { get; set; } = new Range<int>(0, 0);
            
            // Generate only if there is space for new item 
            public bool LimitAmountToObjective { get; set; } = false;
            
            // Generate only if there is space for new special item 
            public bool LimitAmountToObjectiveContained { get; set; } = false;
            
            /// <summary>
            /// HP1 to HP3 mark which HP variants may be chosen. HP1 is on by default, so a fresh
            /// setting yields HP 1.
            /// </summary>
            public bool HP1 { get; set; } = true;
            public bool HP2 { get; set; } = false;
            public bool HP3 { get; set; } = false;
            
            /// <summary>
            /// Builds a new three-element list on every read, where index 0 is HP1. Changing the
            /// list does not change the flags.
            /// </summary>
            public IReadOnlyList<bool> HPs => new List<bool>(){HP1, HP2, HP3};

            /// <summary>
            /// Turns the flags into HP numbers. With HP1 and HP3 set, this yields 1 and 3, because
            /// index 0 maps to 1 and index 2 maps to 3.
            /// </summary>
            public IEnumerable<int> EnabledHPs => HPs.Indexed().Where(x => x.Value).Select(x => x.Index + 1);

            public SpecialItemSettings()
            {
            }
            
            /// <summary>
            /// Copy constructor used by GetSpecialItemSettings, so that rewriting SpecialItemType
            /// on the copy leaves the configured slot unchanged.
            /// </summary>
            public SpecialItemSettings(SpecialItemSettings settings)
            {
                // A null source leaves every property at its default: HP1 on, a move range of
                // (1,1) and an on-board limit of (0,0).
                if (settings == null)
                {
                    return;
                }

                SpecialItemType = settings.SpecialItemType;
                ContainedSpecialItem = settings.ContainedSpecialItem;
                AttachmentItem = settings.AttachmentItem;
                InitialSpawnDelay = settings.InitialSpawnDelay;
                SpawnAfterMoveAmount = settings.SpawnAfterMoveAmount;
                LimitAmountOnBoard = settings.LimitAmountOnBoard;
                LimitAmountToObjective = settings.LimitAmountToObjective;
                LimitAmountToObjectiveContained = settings.LimitAmountToObjectiveContained;
                // The HP flags are copied through SetHPEnabled. The indices 0 to 2 become HP
                // counts 1 to 3, which stays inside the range the switch accepts.
                settings.HPs.Indexed().ForEach(x => SetHPEnabled(x.Index + 1, x.Value));
            }

            /// <summary>
            /// Accepts only 1, 2 or 3. Any other count throws ArgumentOutOfRangeException.
            /// </summary>
            public void SetHPEnabled(int hpCount, bool enabled)
            {
                switch (hpCount)
                {
                    case 1:
                        HP1 = enabled;
                        break;
                    case 2:
                        HP2 = enabled;
                        break;
                    case 3:
                        HP3 = enabled;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(hpCount));
                }
            }

            /// <summary>
            /// Picks one of the enabled HP numbers. If all three flags are off, it returns 1
            /// instead of picking from an empty sequence.
            /// </summary>
            public int GetRandomHP()
            {
                return EnabledHPs.Any() ? EnabledHPs.Pick() : 1;
            }

            /// <summary>
            /// A "smart" setting is one whose spawning CheckSpecialItemConditions compares against
            /// the collection requirement.
            /// </summary>
            public bool IsSmart()
            {
                return LimitAmountToObjective || LimitAmountToObjectiveContained;
            }

            /// <summary>
            /// With LimitAmountToObjectiveContained set, the objective and board counts are looked
            /// up by ContainedSpecialItem rather than by SpecialItemType.
            /// </summary>
            public string GetSpecialItemType()
            {
                return LimitAmountToObjectiveContained ? ContainedSpecialItem : SpecialItemType;
            }

            /// <summary>
            /// True only when at least one bound is positive and Min does not exceed Max. The
            /// default (0,0) gives false, (2,5) gives true and (5,2) gives false.
            /// </summary>
            internal bool HasLimitAmountOnBoard()
            {
                return (LimitAmountOnBoard.Min > 0 || LimitAmountOnBoard.Max > 0) && LimitAmountOnBoard.Min <= LimitAmountOnBoard.Max;
            }
        }
        #endregion

        #region --- Properties ---

        [Category(kReferencesCategory)]
        public Collider2D Collider { get; set; }

        [Category(kSpawningCategory)]
        public Direction Direction
        {
            get => direction;
            set => NotifySet(ref direction, value, nameof(Direction));
        }

        [Category(kSpawningCategory)]
        public float InitialForce
        {
            get => initialForce;
            set => NotifySet(ref initialForce, value, nameof(InitialForce));
        }

        [AllowNull(false)]
        [Category(kSpawningCategory)]
#pragma warning disable CA2227 // Collection properties should be read only
        public List<TileSettings> TileTypesToSpawn { get; set; } = new List<TileSettings>();
#pragma warning restore CA2227 // Collection properties should be read only

        [Category(kSpawningCategory)]
        public SpecialItemSettings SpecialItemSpawning { get; set; } = default;
        
        [Category(kSpawningCategory)]
        public SpecialItemSettings SpecialItemSpawning2 { get; set; } = default;
        
        [Category(kSpawningCategory)]
        public SpecialItemSettings SpecialItemSpawning3 { get; set; } = default;

        [Category(kSpawningCategory)]
        public bool ConsiderItemsInContainers 
        { 
            get => considerItemsInContainers; 
            set => NotifySet(ref considerItemsInContainers, value, nameof(ConsiderItemsInContainers)); 
        }

        /// <summary>
        /// Browsable(false) hides these delegates from property grids. They are assigned at
        /// runtime. CheckSpecialItemConditions calls this one and TileTypeAmountOnBoard directly,
        /// so they must be set before a smart or board-limited setting is checked.
        /// TileTypeRequirementCalculator is called with ?. instead.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore(true)]
        public Func<string, int> TileTypeAmountRequiredToCollect { get; set; }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public Func<string, int> TileTypeAmountOnBoard { get; set; }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public Func<string, int?> TileTypeRequirementCalculator { get; set; }

#pragma warning disable CA2227 // Collection properties should be read only
        /// <summary>
        /// Tiles currently overlapping the collider. The set is filled by TriggerEntered or AddTile
        /// and emptied by RemoveTile.
        /// </summary>
        public HashSet<Tile> TilesInside { get; } = new HashSet<Tile>();
#pragma warning restore CA2227 // Collection properties should be read only
        public bool IsFree => TilesInside.None();

        /// <summary>
        /// When true, OnStart runs Validate, which warns if TileTypesToSpawn is empty.
        /// </summary>
        public bool IsGlobalSpawner { get; set; } = false;
        private StagedLevel stagedLevel;
        private ItemDataTable itemDataTable;
        private DynamicSpecialItemGenerator dynamicSpecialItemGenerator;

        private Direction direction = Direction.Down;
        private float initialForce = 0.0f;

        /// <summary>
        /// Counts down once per generation attempt that passes the smart check. It is seeded from
        /// the first setting's InitialSpawnDelay in OnStart.
        /// </summary>
        private int specialItemSpawnDelay = 0;
        /// <summary>
        /// Counts down once per move in Moved and is redrawn by CalculateMoveDelay after each
        /// special item is spawned. While it is above 0, spawning is blocked unless the board is
        /// under LimitAmountOnBoard.Min.
        /// </summary>
        private int specialItemMoveDelay = 0;
                
        public event Action OnTilesInsideChanged;

        #endregion

        #region --- Public Methods ---
        /// <summary>
        /// Tries for a special item first and falls back to an ordinary tile. The result is null
        /// only if both fail, for example when no special item may spawn and TileTypesToSpawn is
        /// empty.
        /// </summary>
        public GameObject Generate()
        {
            GameObject obj = TryGenerateSpecialItem();
            obj = obj != null ? obj : GenerateTile();
            return obj;
        }

        /// <summary>
        /// Collects the configured slots in order 1, 2, 3, skipping any that are null or have an
        /// empty SpecialItemType. Slots without a ContainedSpecialItem are swapped for a copy whose
        /// type may be rewritten to a random HP variant. Because this builds fresh copies on every
        /// call, each generation attempt can pick a different HP.
        /// </summary>
        public List<SpecialItemSettings> GetSpecialItemSettings()
        {
            List<SpecialItemSettings> list = new List<SpecialItemSettings>();
            if (!String.IsNullOrEmpty(SpecialItemSpawning?.SpecialItemType))
            {
                list.Add(SpecialItemSpawning);
            }
            if (!String.IsNullOrEmpty(SpecialItemSpawning2?.SpecialItemType))
            {
                list.Add(SpecialItemSpawning2);
            }
            if (!String.IsNullOrEmpty(SpecialItemSpawning3?.SpecialItemType))
            {
                list.Add(SpecialItemSpawning3);
            }
            
            int count = list.Count;
            for(int i = 0; i < count; i++)
            {
                var specialItem = list[i];    
                var newSpecialItem = new SpecialItemSettings(specialItem);
                // Slots with a contained item are left as the original object, with no HP rewrite.
                if (!String.IsNullOrEmpty(specialItem.ContainedSpecialItem))
                {
                    continue;  
                } 
                UseItemWithHP(newSpecialItem);
                // Earlier slots are already replaced by the time later ones are processed, so
                // IndexOf finds the correct slot even when one settings object fills two slots.
                ReplaceItemFromList(list, specialItem, newSpecialItem);
            }

            return list;
        }

        private void ReplaceItemFromList(List<SpecialItemSettings> list, SpecialItemSettings oldItem, SpecialItemSettings newItem)
        {
            int index = list.IndexOf(oldItem);
            list[index] = newItem;
        }
        
        /// <summary>
        /// Only names that exactly match an entry in ItemsWithHealth are rewritten. For
        /// "JellyHexHPJoker" with HP2 and HP3 enabled, the split gives "JellyHex" and "Joker", so
        /// the new type is "JellyHexHP2Joker" or "JellyHexHP3Joker".
        /// </summary>
        private void UseItemWithHP(SpecialItemSettings specialItem)
        {
            if (!ItemsWithHealth.Any(specialItem.SpecialItemType.Equals))
            {
                return;
            }

            var (prefix, suffix) = ItemNameSplitter(specialItem.SpecialItemType);
            IEnumerable<string> enumerable = specialItem.EnabledHPs.Select(hpCount => $"{prefix}HP{hpCount}{suffix}");
            
            // With no HP flag set, HP1 is used, matching GetRandomHP.
            specialItem.SpecialItemType = enumerable.Any()
                ? enumerable.Pick()
                : $"{prefix}HP{1}{suffix}" ;


        }
        
        /// <summary>
        /// Splits at the first "HP" and drops those two characters. For example, "RubbleHP" becomes
        /// ("Rubble", ""). The name must contain "HP", and every name in ItemsWithHealth does.
        /// </summary>
        private (string prefix, string suffix) ItemNameSplitter(string itemName)
        {
            int idx = itemName.IndexOf("HP");
            string prefix = itemName.Substring(0, idx);
            string suffix = itemName.Substring(idx+2);
            return (prefix, suffix);
        }
        
        /// <summary>
        /// Yields a value from the dictionary on every step and never ends on its own, so callers
        /// must bound it, for example with Take. The values are copied to a list once, when
        /// enumeration starts.
        /// </summary>
        public IEnumerable<Tvalue> RandomValues<Tkey, Tvalue>(IDictionary<Tkey, Tvalue> dict)
        {
            FastRandom rand = new FastRandom();
            List<Tvalue> values = Enumerable.ToList(dict.Values);
            int size = dict.Count;
            while(true)
            {
                yield return values[rand.Next(size)];
            }
        }

        /// <summary>
        /// Copies the list itself, but the TileSettings objects are shared with the source spawner.
        /// </summary>
        public void CopyTileTypesToSpawn(SpawningPoint sp)
        {
            TileTypesToSpawn = new List<TileSettings>(sp.TileTypesToSpawn);
        }

        #endregion

        #region --- Generation Methods ---

        /// <summary>
        /// Picks one eligible slot at random. If the conditions allow it, the generator builds the
        /// item from that slot plus freshly picked base tile data, which may be null when no tile
        /// types are set, and the move delay is then redrawn.
        /// </summary>
        GameObject TryGenerateSpecialItem()
        {
            GameObject obj = null;
            SpecialItemSettings specialItem = GetSpecialItemSettings().RandomElement();
            if (specialItem == null || specialItem.SpecialItemType == null)
            {
                return obj;
            }
            
            bool canSpawn = CheckSpecialItemConditions(specialItem);
            
            if (canSpawn)
            {
                obj = dynamicSpecialItemGenerator.GenerateSpecialItem(specialItem, GenerateTileData());
                ResetSpecialItemConditions();
            }
            return obj;
        }

        internal bool CanSpawnCollectible()
        {
            // False when there is no current stage. Otherwise, the answer depends on whether the
            // spawner's world position lies on that stage.
            return stagedLevel.CurrentStage?.IsPointOnStage(LevelEditorHelper.ToVector2(this.GameObject.WorldPosition)) ?? false;
        }

        /// <summary>
        /// The checks run in a fixed order. Because the objective check comes first, a smart block
        /// does not use up specialItemSpawnDelay. A board count below LimitAmountOnBoard.Min
        /// returns true before the move delay is looked at.
        /// </summary>
        private bool CheckSpecialItemConditions(SpecialItemSettings specialItem)
        {
            // Generate only if there is space for that item
            if (specialItem.IsSmart())
            {
                // Blocks spawning once the required amount is at or above the calculated amount.
                // If TileTypeRequirementCalculator is null, amountOnBoard is null, the lifted >=
                // comparison is false, and this check does not block.
                int amountRequiredToCollect = TileTypeAmountRequiredToCollect(specialItem.GetSpecialItemType());
                int? amountOnBoard = TileTypeRequirementCalculator?.Invoke(specialItem.GetSpecialItemType());
                if (amountRequiredToCollect >= amountOnBoard)
                {
                    return false;
                }
            }
            
            // After this amount of moves other items can spawn (moves between delay)
            if (specialItemSpawnDelay > 0)
            {
                // Each blocked call uses up one step. With InitialSpawnDelay 2, the first two
                // attempts that pass the smart check return false, and the third goes on.
                specialItemSpawnDelay--;
                return false;
            }
            
            // Generate if there is not enough items on the board
            if (specialItem.HasLimitAmountOnBoard())
            {
                // With a range of (2,4), a count of 1 spawns at once, a count of 4 or more never
                // spawns, and a count of 2 or 3 falls through to the move delay.
                int amountOnBoard = TileTypeAmountOnBoard(specialItem.GetSpecialItemType());
                if (amountOnBoard < specialItem.LimitAmountOnBoard.Min)
                {
                    return true;
                }
                else if (amountOnBoard >= specialItem.LimitAmountOnBoard.Max)
                {
                    return false;
                }
            }
            
            // Generate after how many moves
            if (specialItemMoveDelay > 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Called only after a special item has actually been generated, so the move count restarts
        /// from that spawn.
        /// </summary>
        private void ResetSpecialItemConditions()
        {
            specialItemMoveDelay = CalculateMoveDelay();
        }

        /// <summary>
        /// Uses the given data, or otherwise a weighted pick. A pooled object is reused when
        /// SpawnPool has one for the template file; otherwise a new one is created from that file.
        /// Null data gives null.
        /// </summary>
        public GameObject GenerateTile(ItemData generationTileData = null)
        {
            ItemData tileData = generationTileData==null ? GenerateTileData() : generationTileData;
            if (tileData != null)
            {
                GameObject obj = null;
                obj = SpawnPool.GetBallFromPool(tileData.TemplateFilename);
                if (obj != null)
                {
                    return obj;
                }
                else
                {
                    return World.CreateObjectFromFile(tileData.TemplateFilename);
                }
            }
            else
            {
                return null;
            }
        }

        public string GenerateTileName()
        {
            if (TileTypesToSpawn.Any()) 
            {
                // Weight selects the entry. The RandomType.TileGenerator stream is the same one
                // CalculateMoveDelay uses.
                return TileTypesToSpawn.WeightedPick(t => t.Weight, null, RandomType.TileGenerator).TileType;
            }
            else 
            {
                return null;
            }
        }

        public ItemData GenerateTileData()
        {
            string tileName = GenerateTileName();
            if (tileName != null)
            {
                // Turns the picked name into item data through the global ItemDataTable, so
                // OnStart must have run first.
                return itemDataTable.ResolveToItemData(tileName);
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region --- Lifecycle ---

        /// <summary>
        /// The order matters: the collider handlers and the global components are set up before the
        /// counters are seeded. Only the first eligible slot's InitialSpawnDelay and move range are
        /// used here. A positive InitialSpawnDelay replaces the initial move delay instead of
        /// adding to it.
        /// </summary>
        public override void OnStart()
        {
            if (IsGlobalSpawner)
            {
                Validate();
            }

            Collider.OnTriggerEnter2D += TriggerEntered;
            Collider.OnTriggerExit2D += TriggerExited;

            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            dynamicSpecialItemGenerator = World.GetGlobalComponent<DynamicSpecialItemGenerator>();
            
            SpecialItemSettings specialItem = GetSpecialItemSettings().FirstOrDefault();
            if (specialItem != null)
            {
                if(specialItem.InitialSpawnDelay > 0)
                {
                    specialItemSpawnDelay = specialItem.InitialSpawnDelay;
                }
                else
                {
                    specialItemMoveDelay = CalculateMoveDelay();
                }
                
                // OnMoved is subscribed only when at least one special-item slot is configured,
                // since otherwise the move counter is never read.
                EventManager eventManager = World.GetGlobalComponent<EventManager>();
                eventManager.OnMoved += Moved;
            }
        }

        /// <summary>
        /// Only logs a warning. Spawning still goes ahead, and GenerateTile then returns null.
        /// </summary>
        private void Validate()
        {
            bool containsColoredBallData = TileTypesToSpawn.Any();
            string message = GameObject.Name + " does not contain colored ball spawn data! Make sure it is set up correctly.";

            if (!containsColoredBallData)
            {
                LogWarning(message);
                return;
            }
        }

        /// <summary>
        /// Draws from the first eligible slot's SpawnAfterMoveAmount, whichever slot was spawned.
        /// Max + 1 is passed as the upper argument, so the default (1,1) becomes Random.Range(1, 2,
        /// ...). The list must not be empty, which holds here because both callers run only after a
        /// slot was found.
        /// </summary>
        private int CalculateMoveDelay()
        {
            Range<int> range = GetSpecialItemSettings().First().SpawnAfterMoveAmount;
            return Random.Range(range.Min, range.Max + 1, RandomType.TileGenerator);
        }

        /// <summary>
        /// Removes the same handlers OnStart added. For a standard event, removing the OnMoved
        /// handler is harmless even when OnStart never subscribed it.
        /// </summary>
        public override void OnStop()
        {
            Collider.OnTriggerEnter2D -= TriggerEntered;
            Collider.OnTriggerExit2D -= TriggerExited;
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnMoved -= Moved;
        }

        /// <summary>
        /// The Contains check keeps AddTile from attaching the tile's handlers twice when the same
        /// tile enters again.
        /// </summary>
        private void TriggerEntered(Collider2D collider)
        {
            Tile tile = GetTileOfCollider(collider);

            if (tile != null && !TilesInside.Contains(tile))
            {
                AddTile(tile);
            }
        }

        private void TriggerExited(Collider2D collider)
        {
            Tile tile = GetTileOfCollider(collider);

            if (tile != null)
            {
                RemoveTile(tile);
            }
        }

        /// <summary>
        /// Counts the move delay down and stops at 0. It never goes negative.
        /// </summary>
        private void Moved(Tile tile)
        {
            if (specialItemMoveDelay > 0)
            {
                specialItemMoveDelay--;
            }
        }

        /// <summary>
        /// Public so that other code can register a tile without a trigger. Collecting, discarding,
        /// shuffling or resetting the tile removes it again through RemoveTile.
        /// </summary>
        public void AddTile(Tile tile)
        {
            tile.OnBeingCollected += RemoveTile;
            tile.OnBeingDiscarded += RemoveTile;
            tile.OnBeingShuffled += RemoveTile;
            tile.OnBeingReset += RemoveTile;

            TilesInside.Add(tile);
            OnTilesInsideChanged?.Invoke();
        }

        /// <summary>
        /// Handlers are detached only when the tile was actually in the set, which keeps
        /// subscriptions balanced with AddTile. A repeated removal does nothing and raises no
        /// event.
        /// </summary>
        private void RemoveTile(Tile tile)
        {
            
            bool wasRemoved = TilesInside.Remove(tile);

            if (wasRemoved)
            {
                tile.OnBeingCollected -= RemoveTile;
                tile.OnBeingDiscarded -= RemoveTile;
                tile.OnBeingShuffled -= RemoveTile;
                tile.OnBeingReset -= RemoveTile;

                OnTilesInsideChanged?.Invoke();
            }
        }

        private Tile GetTileOfCollider(Collider2D collider)
        {
            // Trigger colliders are ignored, so only solid tile colliders count as being inside.
            return collider.IsTrigger ? null : collider.GetComponent<Tile>();
        }
        #endregion
        
        /// <summary>
        /// Token numbers for the fast-access members, starting at 1 in declaration order. They must
        /// match the numbers in __FastAccessMap below.
        /// </summary>
        private enum Keys
        {
            /// <summary>
            /// Automatically generated key based on <see cref="OnTilesInsideChanged"/>.
            /// </summary>
            OnTilesInsideChanged = 1, 

            /// <summary>
            /// Automatically generated key based on <see cref="direction"/>.
            /// </summary>
            direction, 

            /// <summary>
            /// Automatically generated key based on <see cref="initialForce"/>.
            /// </summary>
            initialForce, 

            /// <summary>
            /// Automatically generated key based on <see cref="considerItemsInContainers"/>.
            /// </summary>
            considerItemsInContainers, 

            /// <summary>
            /// Automatically generated key based on <see cref="specialItemSpawnDelay"/>.
            /// </summary>
            specialItemSpawnDelay, 

            /// <summary>
            /// Automatically generated key based on <see cref="specialItemMoveDelay"/>.
            /// </summary>
            specialItemMoveDelay, 

            /// <summary>
            /// Automatically generated key based on <see cref="stagedLevel"/>.
            /// </summary>
            stagedLevel, 

            /// <summary>
            /// Automatically generated key based on <see cref="itemDataTable"/>.
            /// </summary>
            itemDataTable, 

            /// <summary>
            /// Automatically generated key based on <see cref="dynamicSpecialItemGenerator"/>.
            /// </summary>
            dynamicSpecialItemGenerator, 

            /// <summary>
            /// Automatically generated key based on <see cref="Collider"/>.
            /// </summary>
            Collider, 

            /// <summary>
            /// Automatically generated key based on <see cref="TileTypesToSpawn"/>.
            /// </summary>
            TileTypesToSpawn, 

            /// <summary>
            /// Automatically generated key based on <see cref="Direction"/>.
            /// </summary>
            Direction, 

            /// <summary>
            /// Automatically generated key based on <see cref="InitialForce"/>.
            /// </summary>
            InitialForce, 

            /// <summary>
            /// Automatically generated key based on <see cref="SpecialItemSpawning"/>.
            /// </summary>
            SpecialItemSpawning, 

            /// <summary>
            /// Automatically generated key based on <see cref="SpecialItemSpawning2"/>.
            /// </summary>
            SpecialItemSpawning2, 

            /// <summary>
            /// Automatically generated key based on <see cref="SpecialItemSpawning3"/>.
            /// </summary>
            SpecialItemSpawning3, 

            /// <summary>
            /// Automatically generated key based on <see cref="ConsiderItemsInContainers"/>.
            /// </summary>
            ConsiderItemsInContainers, 

            /// <summary>
            /// Automatically generated key based on <see cref="TileTypeAmountRequiredToCollect"/>.
            /// </summary>
            TileTypeAmountRequiredToCollect, 

            /// <summary>
            /// Automatically generated key based on <see cref="TileTypeAmountOnBoard"/>.
            /// </summary>
            TileTypeAmountOnBoard, 

            /// <summary>
            /// Automatically generated key based on <see cref="TileTypeRequirementCalculator"/>.
            /// </summary>
            TileTypeRequirementCalculator, 

            /// <summary>
            /// Automatically generated key based on <see cref="TilesInside"/>.
            /// </summary>
            TilesInside, 

            /// <summary>
            /// Automatically generated key based on <see cref="IsFree"/>.
            /// </summary>
            IsFree, 

            /// <summary>
            /// Automatically generated key based on <see cref="IsGlobalSpawner"/>.
            /// </summary>
            IsGlobalSpawner, 

        }
        /// <summary>
        /// A non-zero level means the token belongs to a base class, so the call is passed down
        /// with one level removed.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) base.SetFastValue(token, level - 1, value);
            else switch(token)
            {
                // TilesInside and IsFree have no setter, so writes to these tokens are accepted
                // and ignored.
                case (int)Keys.TilesInside: break;
                case (int)Keys.IsFree: break;
                case (int)Keys.OnTilesInsideChanged: OnTilesInsideChanged = (System.Action)value; break;
                case (int)Keys.direction: direction = (Direction)value; break;
                case (int)Keys.initialForce: initialForce = (float)value; break;
                case (int)Keys.considerItemsInContainers: considerItemsInContainers = (bool)value; break;
                case (int)Keys.specialItemSpawnDelay: specialItemSpawnDelay = (int)value; break;
                case (int)Keys.specialItemMoveDelay: specialItemMoveDelay = (int)value; break;
                case (int)Keys.stagedLevel: stagedLevel = (StagedLevel)value; break;
                case (int)Keys.itemDataTable: itemDataTable = (ItemDataTable)value; break;
                case (int)Keys.dynamicSpecialItemGenerator: dynamicSpecialItemGenerator = (DynamicSpecialItemGenerator)value; break;
                case (int)Keys.Collider: Collider = (Collider2D)value; break;
                case (int)Keys.TileTypesToSpawn: TileTypesToSpawn = (List<TileSettings>)value; break;
                case (int)Keys.Direction: Direction = (Direction)value; break;
                case (int)Keys.InitialForce: InitialForce = (float)value; break;
                case (int)Keys.SpecialItemSpawning: SpecialItemSpawning = (SpecialItemSettings)value; break;
                case (int)Keys.SpecialItemSpawning2: SpecialItemSpawning2 = (SpecialItemSettings)value; break;
                case (int)Keys.SpecialItemSpawning3: SpecialItemSpawning3 = (SpecialItemSettings)value; break;
                case (int)Keys.ConsiderItemsInContainers: ConsiderItemsInContainers = (bool)value; break;
                case (int)Keys.TileTypeAmountRequiredToCollect: TileTypeAmountRequiredToCollect = (Func<string, int>)value; break;
                case (int)Keys.TileTypeAmountOnBoard: TileTypeAmountOnBoard = (Func<string, int>)value; break;
                case (int)Keys.TileTypeRequirementCalculator: TileTypeRequirementCalculator = (Func<string, int?>)value; break;
                case (int)Keys.IsGlobalSpawner: IsGlobalSpawner = (bool)value; break;
                // Unknown tokens at this level throw FastAccessException.
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Reads use the same level rule as SetFastValue. Every key, including the get-only
        /// TilesInside and IsFree, can be read.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            if (level != 0) result = base.GetFastValue(token, level - 1);
            else switch(token)
            {
                case (int)Keys.OnTilesInsideChanged: result = OnTilesInsideChanged; break;
                case (int)Keys.direction: result = direction; break;
                case (int)Keys.initialForce: result = initialForce; break;
                case (int)Keys.considerItemsInContainers: result = considerItemsInContainers; break;
                case (int)Keys.specialItemSpawnDelay: result = specialItemSpawnDelay; break;
                case (int)Keys.specialItemMoveDelay: result = specialItemMoveDelay; break;
                case (int)Keys.stagedLevel: result = stagedLevel; break;
                case (int)Keys.itemDataTable: result = itemDataTable; break;
                case (int)Keys.dynamicSpecialItemGenerator: result = dynamicSpecialItemGenerator; break;
                case (int)Keys.Collider: result = Collider; break;
                case (int)Keys.TileTypesToSpawn: result = TileTypesToSpawn; break;
                case (int)Keys.Direction: result = Direction; break;
                case (int)Keys.InitialForce: result = InitialForce; break;
                case (int)Keys.SpecialItemSpawning: result = SpecialItemSpawning; break;
                case (int)Keys.SpecialItemSpawning2: result = SpecialItemSpawning2; break;
                case (int)Keys.SpecialItemSpawning3: result = SpecialItemSpawning3; break;
                case (int)Keys.ConsiderItemsInContainers: result = ConsiderItemsInContainers; break;
                case (int)Keys.TileTypeAmountRequiredToCollect: result = TileTypeAmountRequiredToCollect; break;
                case (int)Keys.TileTypeAmountOnBoard: result = TileTypeAmountOnBoard; break;
                case (int)Keys.TileTypeRequirementCalculator: result = TileTypeRequirementCalculator; break;
                case (int)Keys.TilesInside: result = TilesInside; break;
                case (int)Keys.IsFree: result = IsFree; break;
                case (int)Keys.IsGlobalSpawner: result = IsGlobalSpawner; break;
                default: throw new FastAccessException(token);
            }
            return result;
        }
        
        /// <summary>
        /// Maps a (type, member) key to its token. It is built lazily on the first dty call.
        /// </summary>
        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        
        /// <summary>
        /// Synchronized takes a lock on the type for this static method, so the lazy map build and
        /// its lookups do not run at the same time on two threads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int dty(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(23)
            {
				[new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "OnTilesInsideChanged")] = 1, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "direction")] = 2, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "initialForce")] = 3, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "considerItemsInContainers")] = 4, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "specialItemSpawnDelay")] = 5, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "specialItemMoveDelay")] = 6, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "stagedLevel")] = 7, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "itemDataTable")] = 8, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "dynamicSpecialItemGenerator")] = 9, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "Collider")] = 10, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "TileTypesToSpawn")] = 11, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "Direction")] = 12, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "InitialForce")] = 13, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "SpecialItemSpawning")] = 14, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "SpecialItemSpawning2")] = 15, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "SpecialItemSpawning3")] = 16, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "ConsiderItemsInContainers")] = 17, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "TileTypeAmountRequiredToCollect")] = 18, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "TileTypeAmountOnBoard")] = 19, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "TileTypeRequirementCalculator")] = 20, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "TilesInside")] = 21, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "IsFree")] = 22, [new FastTokenKey("[Game.dll]Game.Scripts.Spawning.SpawningPoint", "IsGlobalSpawner")] = 23
            };
            
            int v;
            // A key not found here is looked up in Component.dty one level deeper. A found token
            // keeps its number in the low 24 bits and gets the level placed above them, so
            // SetFastValue and GetFastValue can route it back to this level.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out v)) v = Component.dty(fastTokenKey, level + 1);
            else v |= level << 24;			
            
            return v;
        }
    }
}
