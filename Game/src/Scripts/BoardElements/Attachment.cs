/*
 * Defines the base for items that sit on a tile and can fly off to a target when collected.
 * Subclasses override the empty lifecycle hooks (attach, detach, shuffle, collect), and SetEnabled
 * shows or hides the visual mesh. The two CreateFlyer overloads build an
 * EventManager.FlyerParameters from the item's data-table entry and hand it to
 * EventManager.CreateFlyer, optionally after a delay. The IFastAccess members map member names to
 * small integer tokens and read or write the matching property. A nonzero level hands the call to
 * the base class's handlers.
 */
namespace Game.Scripts.BoardElements
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Game.Collections;
    using Game.Components;
    using Game.DataTables;
    using Game.Flyer;
    using Game.Scripts.Conditions;
    using Game.Scripts.Events;
    using Game.Utils;
    using Ixtarex.Engine;

    /// <summary>
    /// Define an item that can be attached to Tile
    /// </summary>
    public class Attachment : BoardElement, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Path template for the collection flyer. When null or empty, the first CreateFlyer
        /// overload uses linear movement; otherwise it follows this path template.
        /// </summary>
        public string FlyerPathTemplateFileName { get; set; }
        /// <summary>
        /// Same role as FlyerPathTemplateFileName, but read only by the CreateFlyer overload that
        /// takes explicit start and target objects.
        /// </summary>
        public string BoardFlyerPathTemplateFileName { get; set; }

        /// <summary>
        /// If true, this item can be removed from the Manhattan with the refresh activity
        /// </summary>
        public bool Refreshable { get; set; } = true;

        /// <summary>
        /// It indicates if we can move the object or not
        /// </summary>
        public bool Movable { get; set; } = true;

        /// <summary>
        /// Scale of culked out attachments
        /// </summary>
        public Vector3 LocalScale { get; set; } = Vector3.One;

        /// <summary>
        /// Looked up from the world's global components on every access and never cached, including
        /// when the OnComplete callback runs later.
        /// </summary>
        private EventManager eventManager => World.GetGlobalComponent<EventManager>();

        /// <summary>
        /// Executed when the item is attached to a tile
        /// </summary>
        /// <param name="tile">Tile that this component is attached to</param>
        public virtual void OnAttach(Tile tile) { }

        /// <summary>
        /// Executed when the item is detached from a tile
        /// </summary>
        /// <param name="tile">Tile that this component is attached to</param>
        public virtual void OnDetach(Tile tile) { }

        /// <summary>
        /// Executed when the tile becomes the target of other tile that is being shuffled.
        /// </summary>
        public virtual void OnBeingShuffled(Tile to) { }

        /// <summary>
        /// Exectuted after being shuffled.
        /// </summary>
        public virtual void OnAfterShuffled() { }

        /// <summary>
        /// Empty hook for subclasses, like the other On* members.
        /// </summary>
        public virtual void OnBeingCollected(Component tile) { }

        /// <summary>
        /// Only the mesh object is toggled. If MeshObj is null or disposed, the call does nothing.
        /// </summary>
        public virtual void SetEnabled(bool enabled)
        {
            if (!this.MeshObj.IsNullOrDisposed())
            {
                this.MeshObj.Enabled = enabled;
            }
        }

        /// <summary>
        /// Sends this item flying from its own GameObject to its collection target. The tag is
        /// copied first, and both the table lookup and the callbacks use that copy. After awaiting
        /// delayMS, it invokes EventManager.CreateFlyer, then OnTileCollectionAnimationStarted,
        /// then additionalOnStart, in that order. OnTileCollectionAnimationComplete fires later,
        /// from the flyer's OnComplete. With delayMS = 0, Task.Delay returns an already completed
        /// task, so all three calls happen before this method returns to its caller.
        /// </summary>
        public async void CreateFlyer(bool destroyOnComplete = false, int delayMS = 0, CreateOptions moverCreateOptions = CreateOptions.PositionRotation, System.Action additionalOnStart = null)
        {
            string tag = this.Tag; // we need to copy the tag because it can change when the flyer is completed.

            // The item table must hold an entry for the tag, and its FlyerTemplate picks the flyer
            // template.
            ItemData itemData = World.GetGlobalComponent<ItemDataTable>().Items[tag];
            // TargetPosition starts as a position resolved from the tag and is replaced below when
            // the level has a matching board condition.
            var flyerParameters = new EventManager.FlyerParameters
            {
                PathTemplateFilename = this.FlyerPathTemplateFileName,
                MovementType = string.IsNullOrEmpty(this.FlyerPathTemplateFileName) ? EventManager.FlyerParameters.FlyerMovementType.Linear :
                  EventManager.FlyerParameters.FlyerMovementType.Path,
                TemplateFilename = itemData.FlyerTemplate,
                StartPosition = new FlyerPosition(this.GameObject),
                TargetPosition = new FlyerPosition(tag),
                MoverCreateOptions = moverCreateOptions,
                OnComplete = () =>
                {
                    this.eventManager.OnTileCollectionAnimationComplete?.Invoke(tag);

                    // Destroy happens only after the completion event has been raised for the tag.
                    if (destroyOnComplete)
                    {
                        this.GameObject?.Destroy();
                    }
                }
            };

            // If the level lists any board conditions for this tag, the flyer targets the first
            // one: its FlyerTarget, or its own GameObject when FlyerTarget is null. With no
            // conditions, the tag-based target stays.
            IEnumerable<TileCollectionCondition> conditions = World.GetGlobalComponent<Level>().GetBoardConditions(tag);
            if (conditions.Any() &&
                 conditions.FirstOrDefault() is TileCollectionCondition condition)
            {
                flyerParameters.TargetPosition = new FlyerPosition(condition.FlyerTarget ?? condition.GameObject);
            }

            // Everything after this line runs after the delay, so a caller of this async void
            // method cannot wait for the flyer to be created.
            await Task.Delay(delayMS);

            this.eventManager.CreateFlyer?.Invoke(flyerParameters, null);
            this.eventManager.OnTileCollectionAnimationStarted?.Invoke(tag);
            additionalOnStart?.Invoke();
        }

        /// <summary>
        /// Board-to-board variant. Start and target objects are given directly, the target is
        /// shifted by diffTargetPosition, rotation is disabled, and flyDuration overrides the
        /// flight time. Unlike the other overload, it does not look up level conditions and does
        /// not raise the tile collection started or complete events. additionalOnComplete runs
        /// before the optional destroy.
        /// </summary>
        public async void CreateFlyer(GameObject startDestination, GameObject targetDestination, Vector3 diffTargetPosition, Time flyDuration, bool destroyOnComplete = false, int delayMS = 0, CreateOptions moverCreateOptions = CreateOptions.PositionRotation, System.Action additionalOnStart = null, System.Action additionalOnComplete = null)
        {
            string tag = this.Tag;

            ItemData itemData = World.GetGlobalComponent<ItemDataTable>().Items[tag];
            var flyerParameters = new EventManager.FlyerParameters
            {
                PathTemplateFilename = this.BoardFlyerPathTemplateFileName,
                MovementType = string.IsNullOrEmpty(this.BoardFlyerPathTemplateFileName) ? EventManager.FlyerParameters.FlyerMovementType.Linear :
                    EventManager.FlyerParameters.FlyerMovementType.Path,
                TemplateFilename = itemData.FlyerTemplate,
                StartPosition = new FlyerPosition(startDestination),
                TargetPosition = new FlyerPosition(targetDestination, diffTargetPosition),
                MoverCreateOptions = moverCreateOptions,
                DisableRotation = true,
                FlyDurationOverride = flyDuration,
                OnComplete = () =>
                {
                    additionalOnComplete?.Invoke();

                    if (destroyOnComplete)
                    {
                        this.GameObject?.Destroy();
                    }
                }
            };

            await Task.Delay(delayMS);

            this.eventManager.CreateFlyer?.Invoke(flyerParameters, null);
            additionalOnStart?.Invoke();
        }

        /// <summary>
        /// Uses the GameObject's name, not the Tag.
        /// </summary>
        public override string ToString()
        {
            return GameObject.Name;
        }

        /// <summary>
        /// Writes the member with the given token. A nonzero level forwards the call to the base
        /// class with level reduced by one. Tokens match those assigned in eqv. Token 6
        /// (eventManager) is computed and has no setter, so it is ignored. Value must have the
        /// member's type, or the cast throws. Unknown tokens throw FastAccessException.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
            switch (token)
            {
                case 6:
                    break;
                case 1:
                    this.FlyerPathTemplateFileName = (string)value;
                    break;
                case 2:
                    this.BoardFlyerPathTemplateFileName = (string)value;
                    break;
                case 3:
                    this.Refreshable = (bool)value;
                    break;
                case 4:
                    this.Movable = (bool)value;
                    break;
                case 5:
                    this.LocalScale = (Ixtarex.Engine.Vector3)value;
                    break;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Reads the member with the given token, using the same level forwarding and token numbers
        /// as SetFastValue. Token 6 resolves the EventManager from the world at the moment of the
        /// call.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            if (level != 0) { result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1); return result; }
            switch (token)
            {
                case 1:
                    result = (object)this.FlyerPathTemplateFileName;
                    return result;
                case 2:
                    result = (object)this.BoardFlyerPathTemplateFileName;
                    return result;
                case 3:
                    result = (object)this.Refreshable;
                    return result;
                case 4:
                    result = (object)this.Movable;
                    return result;
                case 5:
                    result = (object)this.LocalScale;
                    return result;
                case 6:
                    result = (object)this.eventManager;
                    return result;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Turns a (type name, member name) key into a token. The map is built once under a lock on
        /// first use. A hit returns the token with level stored from bit 24 upward. A miss asks
        /// BoardElement.err with level + 1.
        /// </summary>
        protected static int eqv(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            lock (typeof(Game.Scripts.BoardElements.Attachment))
                if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(6)
                {
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.Attachment", "FlyerPathTemplateFileName")] = 1,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.Attachment", "BoardFlyerPathTemplateFileName")] = 2,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.Attachment", "Refreshable")] = 3,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.Attachment", "Movable")] = 4,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.Attachment", "LocalScale")] = 5,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.Attachment", "eventManager")] = 6
                };
            int result;
            // Example: a key for "Movable" at level 0 gives 4. A key for BoardElement's "MeshObj"
            // misses here, and err at level 1 returns 2 | (1 << 24) = 16777218.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = Game.Scripts.BoardElements.BoardElement.err(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }

        /// <summary>
        /// Shared by all instances and filled only on the first eqv call.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
    }
}
