/*
 * Records the board state at each step as a child object under a Snapshots root, and can save all
 * snapshots to a stream or load them back. Each snapshot clones every tile object in the safe
 * area, stores the current character and skill data, and highlights the tile that the action
 * clicked. The transforms and destructible health of the originals are written onto the clones as
 * overridden properties, so the saved override template carries the board as it was.
 */
using Game.Characters;
using Game.Scripts;
using Game.Scripts.Destructible;
using Game.Scripts.Powerups;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Game.AI
{
    public class SnapshotManager : Component, ISnapshotManager
    {
        public GameObject SnapshotsRoot { get; private set; }
        public List<GameObject> Snapshots { get; private set; } = new List<GameObject>();

        /// <summary>
        /// Attached to each snapshot object and holds the character and skill data current at that
        /// step.
        /// </summary>
        public class SnapshotInfo : Component
        {
            public class CharacterInfoData
            {
                public string CharacterID { get; set; }

                public string SkillID { get; set; }

                public float SkillScore { get; set; }
            }

            public CharacterInfoData CharacterInfo { get; set; } = new CharacterInfoData();

            /// <summary>
            /// originals maps each clone to its source object. Single throws unless exactly one
            /// clone came from the clicked tile's object. An action that is not a tile click fails
            /// the pattern as null and is ignored.
            /// </summary>
            public void IntegrateAction(IAIAction action, IDictionary<GameObject, GameObject> originals)
            {
                switch (action as ClickTileAIAction)
                {
                    case ClickTileAIAction clickAction:
                        var gameObject = originals.Single(x => x.Value == clickAction.Target.GameObject).Key;
                        World.GetGlobalComponent<Game.BoardEffects.BoardEffectManager>().SelectTile(gameObject.GetComponent<Tile>(), new List<Tile>() { gameObject.GetComponent<Tile>() });
                        break;
                }
            }
        }

        public override void OnStart()
        {
            SnapshotsRoot = World.CreateObject(null, "Snapshots", null, null, CreateOptions.CampaignObject);
            // The root is marked as not saveable and is written only through SaveSnapshots.
            SnapshotsRoot.CanSave = false;
            SnapshotsRoot.Parent = GameObject;
            
            Snapshots = new List<GameObject>();
        }

        public void CreateSnapshot(IAIAction action)
        {
            // The snapshot stays unparented until it is filled, then it joins the root.
            var gameObject = World.CreateObject(null, "Snapshot", null, null, CreateOptions.CampaignObject);

            var originals = new Dictionary<GameObject, GameObject>();

            var level = this.World.GetGlobalComponent<Level>();
            foreach (var aO in level.TilesOnStageInSafeArea.Select(tile => tile.GameObject))
            {
                var clone = aO.Clone();
                originals[clone] = aO;
                clone.Parent = gameObject;
                clone.MakeNameUnique(RenameMode.BeforeClone);
            }

            var characterManager = this.World.GetGlobalComponent<CharacterManager>();
            var snapshotInfo = gameObject.AddComponent<SnapshotInfo>();
            snapshotInfo.CharacterInfo.CharacterID = characterManager.Character.Data.Id;
            snapshotInfo.CharacterInfo.SkillID = characterManager.Character.Data.SkillId;
            snapshotInfo.CharacterInfo.SkillScore = characterManager.Character.Skill.SkillScore;
            // Marks CharacterInfo as overridden so it is included in the saved override template.
            snapshotInfo.SetPropertyOverriden(nameof(SnapshotInfo.CharacterInfo), true);

            // Must run after the clones exist, since it selects the clone of the clicked tile.
            snapshotInfo.IntegrateAction(action, originals);

            // The indexer throws for any child that is not one of the clones recorded above.
            foreach (var clone in gameObject.Children) SetOverrides(clone, originals[clone]);

            gameObject.Parent = SnapshotsRoot;
            gameObject.MakeNameUnique(RenameMode.BeforeClone);
            Snapshots.Add(gameObject);
        }

        public void SaveSnapshots(Stream stream)
        {
            using (TemplateWriter writer = TemplateWriter.FromStream(stream, "*.json"))
            {
                var rootTemplate = SnapshotsRoot.CreateOverrideTemplate();
                writer.WriteDefaultTemplate(rootTemplate, null);
            }
        }

        public void LoadSnapshots(Stream stream)
        {
            // Any existing snapshots are destroyed and the list is rebuilt from the loaded root's
            // children.
            SnapshotsRoot?.Destroy();

            SnapshotsRoot = World.CreateObjectFromStream(stream, "", "Snapshots", null, null, CreateOptions.CampaignObject);
            SnapshotsRoot.CanSave = false;
            SnapshotsRoot.Parent = this.GameObject;
            Snapshots = SnapshotsRoot.Children.ToList();
        }

        public bool IsSnapshotObject(GameObject gameObject)
        {
            // True only for objects that have the root among their ancestors.
            return gameObject.Parents.Contains(SnapshotsRoot);
        }

        public static bool IsDynamicGameObject(GameObject gameObject)
        {
            return gameObject.GetComponent<Tile>() != null
                || gameObject.GetComponent<JokerTile>() != null
                || gameObject.GetComponent<DestructibleItem>() != null
                || gameObject.GetComponent<Explosive>() != null;
        }

        /// <summary>
        /// World position, rotation and applied scale are stored as the clone's local values,
        /// flattening any transform that came from the original's parents. Destructible health is
        /// copied so that damage taken persists in the snapshot.
        /// </summary>
        private static void SetOverrides(GameObject clone, GameObject original)
        {
            if (original.GetComponent<Tile>() != null)
            {
                clone.SetPropertyValue("LocalPosition", original.WorldPosition);
                clone.SetPropertyValue("LocalRotation", original.WorldRotation);
                clone.SetPropertyValue("LocalScale", original.AppliedScale);
            }

            var destructibleItem = original.GetComponent<DestructibleItem>();

            if (destructibleItem != null)
            {
                var clonedDestructibleItem = clone.GetComponent<Scripts.Destructible.DestructibleItem>();
                clonedDestructibleItem.SetPropertyValue("CurrentHealth", destructibleItem.CurrentHealth);
            }
        }
    }
}
