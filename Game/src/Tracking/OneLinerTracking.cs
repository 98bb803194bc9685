/*
 * Counts what happens during one level: OnLevelStart zeroes the counters, and OnLevelLoaded
 * records the level, character, random seeds and start time, counts the tiles already on the board
 * as spawned and subscribes to game events. From then on the event handlers and the internal calls
 * made by game code update the counters, until OnLevelEnding stores the final move count and end
 * time, unsubscribes and calls Save. Separately, tracking lines kept in local storage under
 * "lines" can be turned into Markdown tables and posted to Mattermost. After all of them are sent,
 * the lines are removed and storage is saved.
 */
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Tracking
{
    [Component("Components/OneLinerTracking", false)]
    public class OneLinerTracking : LocalStorageComponent
    {
        /// <summary>
        /// Read from TimeManager, the start in OnLevelLoaded and the end in OnLevelEnding.
        /// </summary>
        private DateTimeOffset startTime;
        private DateTimeOffset endTime;
        private long revisionNumber;
        private string deviceId;
        /// <summary>
        /// Snapshot of the random seeds taken when the level loads.
        /// </summary>
        private Dictionary<RandomType, int> randomSeeds;
        private string levelId;
        private int moveLimitAtStart;
        private int moveCount;
        private string characterId;

        /// <summary>
        /// Set by OnSkillCharged and cleared by OnSkillActivated; while it is true, every move
        /// raises MovesWithSkillCharged.
        /// </summary>
        private bool isSkillCharged;
        /// <summary>
        /// Keyed by tile tag. OnLevelStart pre-fills these with every ItemDataTable tag at zero,
        /// and other tags get an entry the first time they are counted.
        /// </summary>
        private Dictionary<string, int> tileCollected = new Dictionary<string, int>();
        private Dictionary<string, int> tileChanged = new Dictionary<string, int>();
        /// <summary>
        /// Holds only the tile types named by collection objectives, filled in OnLevelLoaded.
        /// </summary>
        private Dictionary<string, int> objectiveTilesCollected = new Dictionary<string, int>();
        private Dictionary<string, int> boosterUsed = new Dictionary<string, int>();
        private int reshuffleCount;
        public List<int> pureBallChainSizes = new List<int>();
        public Dictionary<string, int> tileSpawned = new Dictionary<string, int>();
        public Dictionary<string, int> tileTriggered = new Dictionary<string, int>();

        /// <summary>
        /// Upper bound on the length of one Mattermost message, header included.
        /// </summary>
        private const int MaxCharacterLimit = 6000;

        private Game.DataTables.ItemDataTable itemDataTable;

        public override string FileName
        {
            get
            {
                return "OneLinerTracking";
            }
        }

        public string CSVName => "OneLinerCSV";

        public int SkillUsedCount { get; private set; }

        public int SkillChargedCount { get; private set; }

        public int MovesWithSkillCharged { get; private set; }

        /// <summary>
        /// Indexes the dictionary directly, so the tag must have an entry, either seeded by
        /// OnLevelStart or created by an earlier count, or a KeyNotFoundException is thrown.
        /// </summary>
        public int TokenSpawned => string.IsNullOrEmpty(CollectibleItemTag) ? 0 : tileSpawned[CollectibleItemTag];

        public int TokenCollected => string.IsNullOrEmpty(CollectibleItemTag) ? 0 : tileCollected[CollectibleItemTag];

        public string CollectibleItemTag { get; set; }


        /// <summary>
        /// Must run before OnLevelLoaded, because clearing tileSpawned afterwards would erase the
        /// spawn counts for the starting board.
        /// </summary>
        public void OnLevelStart()
        {
            SkillChargedCount = 0;
            SkillUsedCount = 0;
            MovesWithSkillCharged = 0;
            reshuffleCount = 0;
            isSkillCharged = false;
            tileSpawned.Clear();
            tileCollected.Clear();
            tileChanged.Clear();
            tileTriggered.Clear();
            foreach (var tag in World.GetGlobalComponent<Game.DataTables.ItemDataTable>().Tags)
            {
                tileSpawned[tag] = 0;
                tileCollected[tag] = 0;
                tileChanged[tag] = 0;
                tileTriggered[tag] = 0;
            }

            boosterUsed.Clear();
            // Booster counters are keyed by the enum name string, which is the same key
            // OnBoosterUsed passes to AddBooster.
            foreach (var type in Enum.GetValues(typeof(Game.Boosters.BoosterType)))
            {
                boosterUsed[type.ToString()] = 0;
            }
            pureBallChainSizes.Clear();
        }

        public void OnLevelLoaded()
        {
            Game.Scripts.Level level = World.GetGlobalComponent<Game.Scripts.Level>();
            Game.Characters.CharacterManager characterManager = World.GetGlobalComponent<Characters.CharacterManager>();
            Game.Scripts.GameLogic gameLogic = World.GetGlobalComponent<Game.Scripts.GameLogic>();

            // Each call subscribes the handlers again, so a second load before they are removed
            // would count every event twice.
            AddListeners();

            startTime = World.GetGlobalComponent<Game.Components.TimeManager>().GetTimeStamp();
            randomSeeds = Random.GetSeedInfo();
            levelId = level.Data.Id;
            moveLimitAtStart = level.Moves;
            // Falls back to "N/A" when no character is selected.
            characterId = characterManager.SelectedCharacter?.Id ?? "N/A";

            objectiveTilesCollected.Clear();
            // Only TileCollectionCondition objectives are tracked. CollectClusterElement
            // increments only these keys.
            foreach (var objective in gameLogic.VictoryCondition.TileConditions.OfType<Game.Scripts.Conditions.TileCollectionCondition>().Select(c => c.TileTypeToCollect))
            {
                objectiveTilesCollected[objective] = 0;
            }

            // Tiles present at load are counted as spawned, so later spawns add to this baseline.
            foreach (var tile in World.EnumerateActiveComponents<Scripts.Tile>())
            {
                SpawnTile(tile);
            }
        }

        public override void OnStart()
        {
            // Cached here because EvaluateTag reads it on every spawn and trigger.
            itemDataTable = World.GetGlobalComponent<Game.DataTables.ItemDataTable>();
        }

        public override void OnStop()
        {
            RemoveListeners();
            base.OnStop();
        }

        private void AddListeners()
        {
            Game.Scripts.Events.EventManager events = World.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            events.BeforeClusterCollectionStarted += BeforeClusterCollectionStarted;
            events.OnSkillActivated += OnSkillActivated;
            events.OnFailSafeShuffleStarted += Reshuffle;
            events.OnMoved += OnMoved;
            events.OnBoosterUsed += OnBoosterUsed;

            Game.Scripts.GameLogic gameLogic = World.GetGlobalComponent<Game.Scripts.GameLogic>();
            if (gameLogic != null)
            {
                gameLogic.OnLevelEnding += OnLevelEnding;
            }
        }

        private void RemoveListeners()
        {
            Game.Scripts.Events.EventManager events = World.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            events.BeforeClusterCollectionStarted -= BeforeClusterCollectionStarted;
            events.OnSkillActivated -= OnSkillActivated;
            events.OnFailSafeShuffleStarted -= Reshuffle;
            events.OnMoved -= OnMoved;
            events.OnBoosterUsed -= OnBoosterUsed;

            Game.Scripts.GameLogic gameLogic = World.GetGlobalComponent<Game.Scripts.GameLogic>();
            if (gameLogic != null)
            {
                gameLogic.OnLevelEnding -= OnLevelEnding;
            }
        }

        /// <summary>
        /// Records the size of each cluster whose first tile is a ball. A cluster with no first
        /// tile is treated as not being a ball.
        /// </summary>
        private void BeforeClusterCollectionStarted(Scripts.TapLogic.Cluster cluster, bool _)
        {
            if (cluster.FirstTile?.IsBall ?? false)
            {
                pureBallChainSizes.Add(cluster.Count);
            }
        }

        private void OnLevelEnding(Game.LevelEnd.LevelEndSequence sequence)
        {
            var gameLogic = World.GetGlobalComponent<Game.Scripts.GameLogic>();
            // The move counter is narrowed to int when it is stored.
            moveCount = (int)gameLogic.MoveCounter;

            endTime = World.GetGlobalComponent<Game.Components.TimeManager>().GetTimeStamp();

            // Unsubscribing here stops events that fire during the end sequence from changing the
            // counts.
            RemoveListeners();

            Save();
        }
        private void OnBoosterUsed(Game.Boosters.BoosterType boosterType)
        {
            AddBooster(boosterType.ToString());
        }

        private void OnSkillActivated(Scripts.TapLogic.Cluster cluster)
        {
            isSkillCharged = false;
            SkillUsedCount++;
        }

        internal void OnSkillCharged(Scripts.CharacterSkills.CharacterSkill characterSkill)
        {
            // Charges are counted only once the "CharacterSkillTutorial" tutorial has started. If
            // there is no TutorialManager, the charge is ignored.
            if (World.GetGlobalComponent<Game.Tutorials.TutorialManager>()?.IsTutorialStarted("CharacterSkillTutorial") ?? false)
            {
                isSkillCharged = true;
                SkillChargedCount++;
            }
        }

        private void OnMoved(Scripts.Tile obj)
        {
            if (isSkillCharged)
            {
                MovesWithSkillCharged++;
            }
        }


        internal void SpawnTile(Scripts.Tile tile)
        {
            var tag = EvaluateTag(tile.GameObject);
            // TryGetValue yields 0 for a missing tag, so the first spawn of a new tag stores 1.
            tileSpawned.TryGetValue(tag, out var spawnValue);
            tileSpawned[tag] = spawnValue + 1;
        }

        public void TriggerTile(GameObject go)
        {
            var tag = EvaluateTag(go);
            tileTriggered.TryGetValue(tag, out var triggerValue);
            tileTriggered[tag] = triggerValue + 1;
        }

        /// <summary>
        /// Returns the tile's tag name, except that rockets are split by template. If the template
        /// source equals the template file of the "PowerupRocketVertical" item, the result is
        /// vertical; any other rocket, including one counted when that item is absent, is
        /// horizontal.
        /// </summary>
        private string EvaluateTag(GameObject go)
        {
            var tag = go.GetComponent<Components.Tag>();
            var tagName = tag.TagName;

            if (tagName == "PowerupRocket")
            {
                itemDataTable.Items.TryGetValue("PowerupRocketVertical", out var itemData);
                if (((Ixtarex.Templates.TNode)go.Template).SourceName == itemData?.TemplateFilename)
                {
                    tagName = "PowerupRocketVertical";
                }
                else
                {
                    tagName = "PowerupRocketHorizontal";
                }
            }

            return tagName;

        }

        internal void CollectClusterElement(Scripts.TapLogic.IClusterElement clusterElement)
        {
            // Uses the tile's tag directly rather than EvaluateTag, so rockets are not split into
            // vertical and horizontal here.
            var tag = clusterElement.Tile.Tag;
            // Collected elements count toward tileCollected, and toward objectiveTilesCollected
            // when the tag is an objective. Any other ending action counts as changed.
            if (clusterElement.ActionOnEnd == Scripts.TapLogic.EndingAction.Collect)
            {
                if (objectiveTilesCollected.TryGetValue(tag, out var objectiveValue))
                {
                    objectiveTilesCollected[tag] = objectiveValue + 1;
                }

                tileCollected.TryGetValue(tag, out var collectValue);
                tileCollected[tag] = collectValue + 1;
            }
            else
            {
                tileChanged.TryGetValue(tag, out var changedValue);
                tileChanged[tag] = changedValue + 1;
            }
        }

        internal void AddBooster(string boosterId)
        {
            boosterUsed.TryGetValue(boosterId, out var value);
            boosterUsed[boosterId] = value + 1;
        }

        internal void Reshuffle()
        {
            reshuffleCount++;
        }

        public override bool Save()
        {
            return false;
        }

        private static readonly AsyncLock asyncLock = new AsyncLock();

        /// <summary>
        /// Builds one column per key found in any line, padding absent values with "". For example,
        /// lines {a:1,b:2} and {b:3,c:4} give a:[1,""], b:[2,3], c:["",4]. Every list then has one
        /// entry per line, in line order.
        /// </summary>
        private Dictionary<string, List<JToken>> ParseJsonToDictionary(List<JObject> lines)
        {
            var jsonLinesDictionary = new Dictionary<string, List<JToken>>();
            foreach (var jobj in lines)
            {
                foreach (var key in jobj)
                {
                    if (!jsonLinesDictionary.TryGetValue(key.Key, out var value))
                    {
                        value = new List<JToken>();
                        jsonLinesDictionary[key.Key] = value;
                    }
                }
            }

            foreach (var jobj in lines)
            {
                foreach (var key in jsonLinesDictionary.Keys)
                {
                    jsonLinesDictionary[key].Add(jobj.GetValueOrDefault(key, ""));
                }
            }

            return jsonLinesDictionary;
        }

        private List<string> ComposeMattermostMessages()
        {
            List<string> messages = new List<string>(); ;
            // Returns an empty list when no lines are stored.
            var lines = Get<List<JObject>>("lines", null);
            if (lines?.Any() ?? false)
            {
                var jsonLinesDictionary = ParseJsonToDictionary(lines);

                // For keys a and b, the header is "|a|b|" followed by "|:-|:-|", which marks each
                // column as left-aligned in a Markdown table.
                var header = "|" + string.Join("|", jsonLinesDictionary.Keys) + "|";
                header += Environment.NewLine + string.Concat(Enumerable.Repeat("|:-", jsonLinesDictionary.Keys.Count)) + "|";

                string messageToSend = "";
                for (int i = 0; i < lines.Count; i++)
                {
                    string lineToBeAdded = Environment.NewLine + "|";
                    foreach (var key in jsonLinesDictionary.Keys)
                    {
                        lineToBeAdded += jsonLinesDictionary[key].ElementAt(i) + "|";
                    }

                    // Rows are packed until the header plus the rows would reach the limit. For
                    // example, with a 100-character header, 5850 characters of rows and a
                    // 60-character row, the sum of 6010 starts a new message, and that row opens
                    // it.
                    if (header.Length + messageToSend.Length + lineToBeAdded.Length < MaxCharacterLimit)
                    {
                        messageToSend += lineToBeAdded;
                    }
                    else
                    {
                        messages.Add(header + messageToSend);
                        messageToSend = lineToBeAdded;
                    }
                }
                // Flushes the last, partly filled message.
                messages.Add(header + messageToSend);
            }

            return messages;
        }

        private async Task SendSaveToMattermostAsync()
        {
            // The static lock is shared by all instances, so concurrent sends run one after
            // another and cannot read or remove "lines" at the same time.
            using (await asyncLock.LockAsync())
            {
                var messages = ComposeMattermostMessages();

                // A client component is added only for the length of the send, and messages go out
                // one at a time, in order.
                var mattermostComp = GameObject.AddComponent<MattermostClientComponent>();
                foreach (var message in messages)
                {
                    await mattermostComp.SendMessage("OneLiner", "", new Attachment[]
                    {
                        new Attachment{Text=message }
                    });
                }
                GameObject.RemoveComponent(mattermostComp);

                // Stored lines are removed only after every message has been sent. If a send
                // throws, these steps are skipped and the lines stay in storage.
                Remove("lines");
                base.Save();
            }
        }


        /// <summary>
        /// Sends the tracking lines kept in local storage as table messages to Mattermost
        /// </summary>
        [Debug("Tracking")]
        public static async Task SendToMattermost()
        {
            // Looks up the global tracking component and waits for its send to finish.
            await GameApplication.Instance.World.GetGlobalComponent<OneLinerTracking>()?.SendSaveToMattermostAsync();
        }

        /// <summary>
        /// Sends a social connectivity error test event
        /// </summary>
        [Debug("Tracking")]
        public static void TriggerSocialConnectivityError()
        {
            GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>().TriggerSocialConnectivityError();
        }
    }
}
