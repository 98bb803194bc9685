/*
 * Ties a rope to a tile. Once the level loads, the parent tile is scaled to 0.9 and moved to world
 * Z -0.1. It is marked tied up, scarce, non-replaceable and non-shuffleable, and its Container and
 * DestructibleItem components are disabled. When the rope's own DestructibleItem is hit while
 * barely alive, the parent tile is removed and a rope-free clone is added back to the level. A
 * flyer is created if an active collection condition still needs the rope's tag. OnStart
 * subscribes to the events and OnStop unsubscribes.
 */
using Game.Components;
using Game;
using Game.Scripts.BoardElements;
using Game.Scripts.Conditions;
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Utils;

namespace Game.Scripts
{
    using System.Linq;
    using BoardEffects;
    using Ixtarex.Engine;
    using Ixtarex.Util;

    [Component("Scripts/RopeItem")]
    public class RopeItem : Attachment, IDarkenable, ICollectable, IReleaseable
    {
        public bool ForceReleaseContentEnabled { get; set; } = true;

        /// <summary>
        /// Taken from this game object in OnStart, where it is subscribed at once, so the object
        /// must carry a DestructibleItem.
        /// </summary>
        private DestructibleItem destructible = null;

        public int CollectValue
        {
            get => 1;
        }

        public void DarkenTile()
        {
            MeshObj?.SetFadeToColorEnabled(true);
        }

        public void ResetDarkening()
        {
            MeshObj?.SetFadeToColorEnabled(false);
        }

        public void SetTileFadeColor(Color fadeTo)
        {
            MeshObj?.SetFadeToColorShaderParam(fadeTo);
        }

        public TileLightUp TileLightUp { get; set; }

        public GameObject ParentTileGameObject { get; set; }

        /// <summary>
        /// Resolved from ParentTileGameObject on each access, so it follows joker replacements and
        /// is null while no parent object is set.
        /// </summary>
        private Tile ParentTile => this.ParentTileGameObject?.GetComponent<Tile>();

        private Vector3 InScale => Vector3.One * 0.9f;
        private Vector3 OutScale => Vector3.One;

        private float InPositionZ => 0.1f * -1;
        private Vector3 OutPosition => new Vector3(0, 0, 0.1f);

        private Level Level => World.GetGlobalComponent<Level>();


        public override void OnStart()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnJokerReplaced += this.OnJokerReplaced;
            World.GetGlobalComponent<Level>().OnLevelLoaded += this.OnLevelLoaded;

            // The darkening methods and CanFly all work on this game object through MeshObj.
            MeshObj = GameObject;
            this.destructible = GameObject.GetComponent<DestructibleItem>();
            this.destructible.OnBeforeHit += this.OnBeforeHit;
        }

        private void OnLevelLoaded()
        {
            this.SetParentTile();
        }

        private void OnJokerReplaced(GameObject jokerGameObject, GameObject tileGameObject)
        {
            // Only the joker this rope is tied to is swapped, so later ParentTile lookups resolve
            // to the replacing tile.
            if (this.ParentTileGameObject == jokerGameObject)
            {
                this.ParentTileGameObject = tileGameObject;
            }
        }

        private void SetParentTile()
        {
            if (this.ParentTile != null)
            {
                this.ParentTile.GameObject.LocalScale = this.InScale;
                this.LocalScale = this.OutScale;
                // Only the Z of the parent's world position changes, to -0.1, while the rope sits
                // at local Z 0.1.
                this.ParentTile.GameObject.WorldPosition = this.ParentTile.GameObject.WorldPosition.WithZ(this.InPositionZ);
                this.GameObject.LocalPosition = this.OutPosition;

                this.ParentTile.IsReplaceable = false;
                this.ParentTile.Shuffleable = false;
                this.ParentTile.IsScarce = true;
                this.ParentTile.IsTiedUp = true;
                this.ParentTile.PopVfxModifier = null;

                this.SetConflictingComponentsEnabled(false);
            }
        }

        private void SetConflictingComponentsEnabled(bool enabled)
        {
            var conflictingComponents = new[]
           {
                typeof(Container),
                typeof(DestructibleItem),
            };

            // Results are cast to Component and nulls are dropped, so a parent lacking either type
            // is skipped.
            var conflictingComponentInstances = conflictingComponents
               .Select(type => this.ParentTileGameObject.GetComponent(type)).Select(@object => @object as Component)
               .Where(component => component != null);

            conflictingComponentInstances.ForEach(conflictingComponent => conflictingComponent.Enabled = enabled);
        }

        public override void OnStop()
        {
            this.destructible.OnBeforeHit -= this.OnBeforeHit;
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnJokerReplaced -= this.OnJokerReplaced;
            World.GetGlobalComponent<Level>().OnLevelLoaded -= this.OnLevelLoaded;
        }

        private void OnBeforeHit(DestructibleItem obj)
        {
            // Release happens only on the hit that finds the rope barely alive.
            if (this.destructible.IsBarelyAlive())
            {
                this.ReleaseContent();
                if (this.CanFly())
                {
                    this.CreateFlyer();
                }
            }
        }

        public Tile ReleaseContent()
        {
            // The rope is detached first, then the parent is removed and rebuilt as a clone. The
            // method returns null in every case.
            this.ParentTile?.Detach(this);
            if (this.ParentTile != null)
            {
                this.Level.RemoveTile(this.ParentTile);
                this.BuildContainedTileClone();
            }

            return null;
        }

        private void BuildContainedTileClone()
        {
            var containedGameObject = ParentTileGameObject.Clone();
            // The clone copies the rope too, so its RopeItem object is destroyed and the released
            // tile carries no rope.
            containedGameObject.GetComponentInChildren<RopeItem>().GameObject.Destroy();

            this.SetupContainedGameObjectClone(containedGameObject);
            Tile containedTile = containedGameObject?.GetComponent<Tile>();
            this.SetupContainedTileClone(containedTile);
        }

        private void SetupContainedGameObjectClone(GameObject containedGameObject)
        {
            if (containedGameObject != null)
            {
                // The clone keeps the parent's X and Y, with Z reset to 0 to undo the -0.1 offset,
                // and is placed under the level.
                containedGameObject.WorldPosition = this.ParentTile.GameObject.WorldPosition.WithZ(0);
                containedGameObject.Parent = this.Level.GameObject;
                containedGameObject.MakeNameUnique();
            }
        }

        private void SetupContainedTileClone(Tile containedTile)
        {
            if (containedTile != null)
            {
                TutorialAffectedTileComponent tutorialAffectedTileComponent =
                    this.GetComponent<TutorialAffectedTileComponent>();
                if (tutorialAffectedTileComponent != null)
                {
                    TutorialAffectedTileComponent newTutorialAffectedTileComponent =
                        containedTile.GameObject.AddComponent<TutorialAffectedTileComponent>();
                    // A tutorial step marker on the rope is copied to the released tile.
                    newTutorialAffectedTileComponent.Step = tutorialAffectedTileComponent.Step;
                }

                // The clone takes over the removed parent's attachments before it joins the level.
                containedTile.ReplaceAttachments(this.ParentTile);
                this.Level.AddTile(containedTile, false);
                var oneLiner = World.GetGlobalComponent<OneLinerTracking>();
                oneLiner?.SpawnTile(containedTile);
            }
        }

        private bool CanFly()
        {
            var collectionConditions = World.EnumerateActiveComponents<TileCollectionCondition>();
            if (collectionConditions != null)
            {
                Tag tag = this.MeshObj.GetComponent<Tag>();
                // A flyer is made only if some active TileCollectionCondition still needs tiles
                // with this tag. A missing Tag or no conditions means no flyer.
                return tag != null && collectionConditions.Any(x => x.RemainingNumberOfTilesNeeded(tag.TagName, false) > 0);
            }

            return false;
        }
    }
}
