/*
 * Tracks which character the player uses and creates that character's runtime object when a level
 * starts, or when a character object lands on the top scene. The selected id is read from
 * per-skill local storage when the character filter is on, falls back to the save data, and then
 * to the first unlocked enabled character. OnStart caches the inventory and character table and
 * subscribes to level and inventory events. OnStop removes the same handlers. Every load goes
 * through InitCharacter, which builds the Character from its skill template and then raises
 * OnCharacterLoaded. Other queries combine inventory unlocks, store offers, live events and the
 * battle pass to decide which characters the UI lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Game.Components;
using Game.DataTables;
using Game.Characters.Animators;
using Game.DataTables.Skills;
using Game.Inventories;
using Game.Items;
using Game.Online;
using Game.Rewards;
using Game.SaveData;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.Store;
using Game.Utils;

namespace Game.Characters
{
    [Component("Components/CharacterManager")]
    [Fast]
    public class CharacterManager : PermanentComponent<CharacterManagerSaveData>
    {
        public enum CharacterFilter
        {
            ENABLE,
            DISABLE,
            RESET,
        }
        [Debug]
        public static bool AlwaysEnableCharacterSelector { get; set; } = false;

        /// <summary>
        /// Static and public, so it is shared by every instance. ENABLE and DISABLE are debug
        /// overrides; RESET defers to the config table.
        /// </summary>
        public static CharacterFilter charFilter = CharacterFilter.RESET;
        
        [Debug]
        public static void CharacterFilterEnable()
        {
            charFilter = CharacterFilter.ENABLE;
        }
        [Debug]
        public static void CharacterFilterDisable()
        {
            charFilter = CharacterFilter.DISABLE;
        }
        [Debug]
        public static void CharacterFilterReset()
        {
            charFilter = CharacterFilter.RESET;
        }
        /// <summary>
        /// Recomputed on every read. In RESET mode this fetches ConfigDataTable each time, so a
        /// config change applies without a restart.
        /// </summary>
        public static bool EnableCharacterFilter
        {
            get
            {
                bool enableCharacterFilter = false;
                switch (charFilter)
                {
                    case CharacterFilter.ENABLE:
                        enableCharacterFilter = true;
                        break;
                    case CharacterFilter.DISABLE:
                        enableCharacterFilter = false;
                        break;
                    case CharacterFilter.RESET:
                        var configTable = GameApplication.Instance.World.GetGlobalComponent<ConfigDataTable>();
                        enableCharacterFilter = configTable.Config.EnableCharacterFilter;
                        break;
                }
                return enableCharacterFilter;

            }
        }

        [TemplateIgnore]
        public CharacterData SelectedCharacter
        {
            get
            {
                // With the filter on, the choice is remembered per level skill type, and "ANY" is
                // the key for levels with no skill type. If no entry exists for that key, the
                // save-data selection is used.
                string selected = null;
                if (EnableCharacterFilter)
                {
                    var lvl = World.GetGlobalComponent<Scripts.Level>();
                    if (lvl != null || !MainLoop.IsEditor)
                    {
                        var reason = string.IsNullOrEmpty(lvl.SkillType) ? "ANY" : lvl.SkillType;
                        var selectedCharDict = World.GetLocalStorage()
                            .Get<Dictionary<string, string>>("SelectedCharacterForSkill", new Dictionary<string, string>());
                        selectedCharDict.TryGetValue(reason, out selected);
                    }
                }
                if(string.IsNullOrEmpty(selected))
                {
                    selected = SaveData.SelectedCharacter;
                }
                // FindCharacter returns null for an unknown or disabled id. In that case the first
                // unlocked enabled character is used, and the result can still be null if none are
                // unlocked.
                return FindCharacter(selected) ?? FindDefaultCharacter();
            }

            set
            {
                // Writes the per-skill entry even when the id is unchanged, so the current level's
                // skill type is remembered for the next level of the same type.
                if(EnableCharacterFilter)
                {
                    using (var selectedCharDict = new LocalStorageAccessor<Dictionary<string, string>>("SelectedCharacterForSkill"))
                    {
                        var lvl = World.GetGlobalComponent<Scripts.Level>();
                        var reason = string.IsNullOrEmpty(lvl.SkillType) ? "ANY" : lvl.SkillType;
                        selectedCharDict.Value[reason] = value.Id;
                    }
                }
                // Crashlytics, the network message and the save only happen when the id actually
                // changes, which avoids redundant messages when the same character is re-selected.
                if(SaveData.SelectedCharacter != value.Id)
                {
                    FirebaseCrashlytics.Instance.SetCustomKey("SelectedCharacter", value.Id);
                    TypedNetworkMessage<string>.Send(ENetworkMessageType.SELECT_CHARACTER, value.Id, 0u);
                    SaveData.SelectedCharacter = value.Id;
                }
            }
        }

        public Character Character { get; private set; }

        public CharacterData ForcedCharacter { get; set; }

        public event Action<Character> OnCharacterLoaded;
        /// <summary>
        /// A forced character takes priority over the player's selection for both spawning and
        /// InitCharacter.
        /// </summary>
        private CharacterData CurrentCharacter => ForcedCharacter ?? SelectedCharacter;
        /// <summary>
        /// Builds a new list on every access from the enabled characters the global inventory has
        /// unlocked.
        /// </summary>
        public static List<CharacterData> UnlockedCharacters => EnumerateUnlockedCharacters(GameApplication.Instance.World.GetGlobalComponent<CharacterDataTable>().EnabledCharacters).ToList();
        /// <summary>
        /// Rebuilt on every read by querying the IAP manager, so the result reflects current offers
        /// but is not cached.
        /// </summary>
        public List<CharacterData> CharactersInOffers => GetCharactersInOffers();

        private Inventory inventory;
        private CharacterDataTable characterDataTable;

        public override void OnStart()
        {
            base.OnStart();

            // These cached fields are read by the query methods below, so those methods need
            // OnStart to have run.
            inventory = World.GetGlobalComponent<Inventory>();
            characterDataTable = World.GetGlobalComponent<CharacterDataTable>();

            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnItemAdded += ItemAdded;
            eventManager.OnCharacterLandedOnTopScene += CharacterLandedOnTopScene;
            eventManager.OnLevelStarted += LevelStarted;
            eventManager.OnLevelClosed += LevelClosed;
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnItemAdded -= ItemAdded;
            eventManager.OnCharacterLandedOnTopScene -= CharacterLandedOnTopScene;
            eventManager.OnLevelStarted -= LevelStarted;
            eventManager.OnLevelClosed -= LevelClosed;

            base.OnStop();
        }

        private void ItemAdded(IInventoryItem item)
        {
            if (item is CharacterData cd)
            {
                World.GetGlobalComponent<EventManager>().OnCharacterUnlocked?.Invoke(cd);
            }
        }

        /// <summary>
        /// Moves the landed object under the level's character node. Resetting the local position,
        /// rotation and scale makes it sit exactly on that node regardless of where it landed.
        /// </summary>
        private void CharacterLandedOnTopScene(GameObject characterObject)
        {
            var target = FindTargetNode();

            var characterTransform = characterObject.WorldPosition;

            characterObject.Parent = target;
            characterObject.LocalPosition = Vector3.Zero;
            characterObject.LocalRotation = Quaternion.Identity;
            characterObject.LocalScale = Vector3.One;

            InitCharacter(characterObject);
        }

        /// <summary>
        /// Spawns the current character's mesh only while the character selector is inactive.
        /// </summary>
        private void LevelStarted()
        {
            var characterSelector = World.GetGlobalComponent<GameLogic>().CharacterSelector;
            if (characterSelector.Active == false)
            {
                var target = FindTargetNode();

                var character = CurrentCharacter;
                if (character != null)
                {
                    var characterObject = GameObject.CreateFromFile(World, character.Mesh, target);
                    InitCharacter(characterObject);
                }
            }
        }

        private void InitCharacter(GameObject characterObject)
        {
            // Each character load restarts the skill charge lookup at level 0.
            lastSkillChargeLevel = 0;

            var level = World.GetGlobalComponent<Scripts.Level>();
            // The tile tag is taken from the level's global spawners and passed into the new
            // Character as its primary tile tag.
            string weightedTileTag = level.GetWeightedTileTagFromGlobalSpawners();
            Character = CreateCharacter(CurrentCharacter, weightedTileTag);

            // The animation controller comes from the scene object, not the skill object, so the
            // two objects stay separate.
            Character.AnimationController = characterObject.GetComponent<CharacterAnimationController>();

            OnCharacterLoaded?.Invoke(Character);
        }

        private CharacterData FindCharacter(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var charData = World.GetGlobalComponent<CharacterDataTable>().Characters;
                if (charData.TryGetValue(id, out var character) && character.Enabled)
                {
                    return character;
                }
            }

            return null;
        }

        private CharacterData FindDefaultCharacter()
        {
            var characters = World.GetGlobalComponent<CharacterDataTable>().EnabledCharacters;
            // Returns the first unlocked character in EnabledCharacters order, or null if the list
            // is null or nothing is unlocked.
            return characters == null ? null : EnumerateUnlockedCharacters(characters).FirstOrDefault();
        }

        public GameObject FindTargetNode()
        {
            return World.GetGlobalComponent<Scripts.Level>().GameObject.GetChildByName("character_node", true);
        }

        private void LevelClosed()
        {
            Character = null;
        }

        private Character CreateCharacter(CharacterData characterData, string primaryTileTag)
        {
            var skillData = characterData.FindSkillData();

            // The skill template object is parented to the world root, not the character node.
            var goc = GameObject.AddGameObjectFromFile(skillData.TemplateName);
            goc.Parent = World.Root;

            var skill = goc.GetComponent<CharacterSkill>();
            skill.SetData(skillData);

            return new Character(characterData, skill, primaryTileTag);
        }

        public static IEnumerable<CharacterData> EnumerateUnlockedCharacters(IEnumerable<CharacterData> characters)
        {
            // The inventory is captured now, but the filter is lazy and is evaluated only when the
            // caller enumerates.
            var inventory = GameApplication.Instance.World.GetGlobalComponent<Inventory>();
            return characters.Where(ch => ch.IsUnlockedIn(inventory));
        }

        /// <summary>
        /// Returns an empty list when no IAP manager exists.
        /// </summary>
        public List<CharacterData> GetCharactersInOffers()
        {
            List<CharacterData> charactersInOffers = new List<CharacterData>() { };

            var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
            if (iapManager != null)
            {
                // Only hub promo offers whose DLC is fully present are considered.
                var allIapItems = iapManager.GetIapItems().Where(i => i.IsHubPromo)
                                            .Where(i => !DlcManager.Instance.GetMissingDlcForIapItem(i).Any())
                                            .ToList();

                foreach (var iap in allIapItems)
                {
                    // Takes only the first bundle item that parses to a CharacterData, so each
                    // offer adds at most one character. The same character can appear twice if two
                    // offers contain it.
                    var characterBundleItem = iap.BundleItems.FirstOrDefault(b => World.GetGlobalComponent<RewardFacade>().Parse(b.Item) is CharacterData);
                    if (characterBundleItem == null)
                        continue;

                    var charData = World.GetGlobalComponent<RewardFacade>().Parse(characterBundleItem.Item) as CharacterData;
                    charactersInOffers.Add(charData);
                }
            }
            return charactersInOffers;
        }

        public IEnumerable<CharacterData> GetEnabledAndUnlockedEventCharacters()
        {
            // Returns null when the table has no event characters. Otherwise a character is
            // included if it is on offer, already unlocked, or has an active event, and the result
            // is ordered by UnlockOrder.
            return characterDataTable.EventCharacters?
                .Where(c => (CharactersInOffers.Contains(c) || c.IsUnlockedIn(inventory)) ||
                            IsCharacterEventActive(c))
                .OrderBy(c => c.UnlockOrder);
        }

        public IEnumerable<CharacterData> GetEnabledCharacters(CharacterType type)
        {
            // Lists only characters of the given type that are enabled and unlocked, sorted by
            // UnlockOrder.
            return characterDataTable.EnabledCharacters
                    .Where(c => c.CharacterType == type && c.Enabled)
                    .Where(c => c.IsUnlockedIn(inventory))
                    .OrderBy(charData => charData.UnlockOrder);
        }

        public List<CharacterData> GetEnabledCharactersOnLocation(CampaignDataTable.LocationData location)
        {
            // Does not check unlocks: this lists every enabled character whose Island equals the
            // location id.
            return characterDataTable.EnabledCharacters
                .Where(charData => charData.Island == location.Id)
                .OrderBy(charData => charData.UnlockOrder)
                .ToList();
        }

        /// <summary>
        /// Returns true in two cases. The first is an event character whose TLE event is running.
        /// The second is a character featured as the free or premium battle pass reward while the
        /// pass is active. An event character that fails the first check is still tested against
        /// the battle pass.
        /// </summary>
        public bool IsCharacterEventActive(CharacterData character)
        {
            var sideProgress = World.GetGlobalComponent<SideProgressManager>();
            if (characterDataTable.EventCharacters.Contains(character) && sideProgress.IsEventActiveNow(character.TLE))
            {
                return true;
            }
            var battlePass = World.GetGlobalComponent<BattlePassDataProvider>();
            if (battlePass.IsEventActive)
            {
                // A missing reward gives a null id, which does not match a character with a
                // non-null id.
                return character.Id == battlePass.FreeFeaturedReward.Reward?.Id ||
                       character.Id == battlePass.PremiumFeaturedReward.Reward?.Id;
            }
            return false;
        }

        /// <summary>
        /// True only for a BattlePass-type character with an active event that the player does not
        /// yet own.
        /// </summary>
        public bool IsCharacterUnlockableInSelector(CharacterData character)
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            if (IsCharacterEventActive(character) &&
                character.CharacterType == CharacterType.BattlePass &&
                !character.IsUnlockedIn(inventory))
            {
                return true;
            }
            return false;
        }

        public IEnumerable<CharacterData> UnlockableCharacters()
        {
            return characterDataTable.EnabledCharacters.Where(ch => IsCharacterUnlockableInSelector(ch));
        }

        /// <summary>
        /// Reset to 0 by InitCharacter and read by GetSkillChargeItem.
        /// </summary>
        private int lastSkillChargeLevel = 0;

        public StoreItem GetSkillChargeItem()
        {
            // The returned level is discarded, so lastSkillChargeLevel keeps its value after this
            // call.
            var (skillChargeItem, lastSkillChargeLvl) = FindNextSkillChargeItemAndLevel(lastSkillChargeLevel);
            return skillChargeItem;
        }

        /// <summary>
        /// Prefers the next level's store item and falls back to the current one. For example, with
        /// lastLevel 2 it first looks up "CharacterSkillCharge3". If that is missing or not valid,
        /// it returns "CharacterSkillCharge2" with level 2.
        /// </summary>
        private (StoreItem item, int level) FindNextSkillChargeItemAndLevel(int lastLevel)
        {
            var storeManager = World.GetGlobalComponent<StoreManager>();
            var shopItem = storeManager.GetStoreItem(GetSkillChargeShopItemId(lastLevel + 1));
            if (shopItem?.IsValid ?? false)
            {
                return (shopItem, lastLevel + 1);
            }
            else
            {
                // The fallback item's validity is not checked, and it may be null if that id is
                // not in the store.
                var lastLevelShopItem = storeManager.GetStoreItem(GetSkillChargeShopItemId(lastLevel));
                return (lastLevelShopItem, lastLevel);
            }
        }

        private string GetSkillChargeShopItemId(int level) => $"CharacterSkillCharge{level}";
    }
}
