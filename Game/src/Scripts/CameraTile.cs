/*
 * Launches a flyer from a board tile toward a collection target each time the tile is hit while an
 * active tile-collection condition still needs its tag. Hit checks CanTakePhoto, raises the
 * in-flight count and calls TakePhoto. TakePhoto builds FlyerParameters and either launches them
 * at once or plays the mesh's "hurt" clip and launches them from AnimatorEventHandler on
 * "clipEnd". Each flyer's OnComplete reports the tag to the caller and lowers PicturesFlying,
 * whose moves between zero and non-zero drive the IBoardActivity executing state and event.
 */
using Game.BoardElements;
using Game.Scripts.Conditions;
using Game.Scripts.Destructible;
using Ixtarex.Engine;
using System;
using System.Linq;
using Tag = Game.Components.Tag;
using Ixtarex.VSS;
using static Game.Scripts.Events.EventManager;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Flyer;

namespace Game.Scripts
{
    [Component("Scripts/Tiles/Camera tile")]
    public class CameraTile : Component, IBoardActivity
    {
        int photoCounter = 0;
        EmbeddedAnimatorComponent animator;
        Scripts.Conditions.Condition[] conditions;
        FlyerParameters flyerParameters;
        int picturesFlying = 0;

        /// <summary>
        /// The setter raises onExecutingChanged only when the count crosses between zero and
        /// non-zero: 0→1 and 1→0 fire it, 1→2 and 2→1 do not, and setting the same value does
        /// nothing.
        /// </summary>
        public int PicturesFlying
        {
            get
            {
                return picturesFlying;
            }
            private set
            {
                if (value != picturesFlying)
                {
                    bool changedToActive = value > 0 && picturesFlying == 0;
                    bool changedToInActive = value == 0 && picturesFlying > 0;

                    picturesFlying = value;

                    if (changedToActive || changedToInActive)
                    {
                        onExecutingChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a photo flyer was started. The given conditions replace any
        /// stored by an earlier hit, and TakePhoto uses them to pick flyer targets.
        /// </summary>
        public bool Hit(
            Action<string> onCollectionAnimationComplete,
            Scripts.Conditions.Condition[] conditions = null)
        {
            this.conditions = conditions;

            if (CanTakePhoto())
            {
                // The count is raised before the flyer starts, so IsExecuting is already true
                // while the animation and flight run; the flyer's OnComplete lowers it again.
                PicturesFlying++;
                photoCounter++;
                TakePhoto(onCollectionAnimationComplete);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any active TileCollectionCondition still needs more tiles with this object's
        /// tag. A null enumeration or no active conditions gives false.
        /// </summary>
        bool CanTakePhoto()
        {
            var tileCollectBoostConditions = World.EnumerateActiveComponents<TileCollectionCondition>();
            return tileCollectBoostConditions?.Any(x => x.RemainingNumberOfTilesNeeded(GetComponent<Tag>().TagName) > 0)
                ?? false;
        }

        /// <summary>
        /// SingleOrDefault yields null when the mesh has no embedded animator and throws if it has
        /// more than one; with no animator, flyers launch immediately.
        /// </summary>
        protected override void OnCreate()
        {
            animator = GetComponent<Tile>().MeshObj?.AllComponents
                .OfType<EmbeddedAnimatorComponent>()
                .SingleOrDefault();

            if (animator != null)
            {
                animator.Loop = false;
            }
        }

        void TakePhoto(
            Action<string> onCollectionAnimationComplete)
        {
            Tile tile = GetComponent<Tile>();

            World.GetGlobalComponent<ItemDataTable>().Items.TryGetValue(tile.Tag, out ItemData itemData);
            string templateFilename = itemData?.FlyerTemplate;
            
            var remainingNumberOfTiles = GameObject.World.GetGlobalComponent<GameLogic>()
                .VictoryCondition.RemainingNumberOfTilesNeeded(GetComponent<Tag>().TagName);
            // Keeps only conditions that are non-null and not destroyed. When none remain, or none
            // were passed, the else branch targets the tag instead.
            var pertinentConditions = conditions?.Where(c => c != null)
                .Where(c => !c.Destroyed)
                .ToList();

            if (pertinentConditions?.Any() ?? false)
            {
                foreach (var condition in pertinentConditions)
                {
                    var tileCollectionCondition = condition as Scripts.Conditions.TileCollectionCondition;
                    // Aims at FlyerTarget when the condition is a TileCollectionCondition with a
                    // non-null FlyerTarget; otherwise aims at the condition's own game object.
                    FlyerPosition targetPos = new FlyerPosition(tileCollectionCondition?.FlyerTarget ?? condition.GameObject);

                    // Each pass assigns flyerParameters anew, so with several pertinent conditions
                    // the stored parameters are those built for the last one in the list.
                    flyerParameters = new FlyerParameters()
                    {
                        TemplateFilename = templateFilename,

                        StartPosition = new FlyerPosition(GameObject),

                        TargetPosition = targetPos,
                        
                        OnComplete = () =>
                        {
                            // Impact VFX is spawned at the target only on this condition path, and
                            // only when the tile names a template.
                            if (!string.IsNullOrEmpty(tile.ImpactVfxTemplateName))
                            {
                                World.GetGlobalComponent<Scripts.Events.EventManager>().CreateVFX?.Invoke(tile.ImpactVfxTemplateName, targetPos, null);
                            }

                            onCollectionAnimationComplete?.Invoke(tile.Tag);
                            PicturesFlying--;
                        },
                    };
                }
            }
            else
            {
                flyerParameters = new FlyerParameters()
                {
                    TemplateFilename = templateFilename,

                    StartPosition = new FlyerPosition(GameObject),
                    
                    TargetPosition = new FlyerPosition(tile.Tag),

                    OnComplete = () =>
                    {
                        onCollectionAnimationComplete?.Invoke(tile.Tag);
                        PicturesFlying--;
                    }
                };
            }

            // With an animator, the flyer waits for the "hurt" clip. The handler is attached once
            // per photo and detaches itself in AnimatorEventHandler.
            if (animator != null)
            {
                animator.CurrentClipName = "hurt";
                animator.EventHandlers += AnimatorEventHandler;
            }
            else
            {
                World.GetGlobalComponent<Scripts.Events.EventManager>().CreateFlyer?.Invoke(flyerParameters, null);
            }
        }

        /// <summary>
        /// Launches the flyer stored by the latest TakePhoto. It then unsubscribes and returns the
        /// animator to "idle", so later clip events do not launch again.
        /// </summary>
        void AnimatorEventHandler(object sender, AnimatorEventArgs args)
        {
            if (args.Name == "clipEnd")
            {
                World.GetGlobalComponent<Scripts.Events.EventManager>().CreateFlyer?.Invoke(flyerParameters, null);

                animator.EventHandlers -= AnimatorEventHandler;
                animator.CurrentClipName = "idle";
            }
        }

        EventHandler onExecutingChanged;

        public Color32 TextColor
        {
            get => Color32.White;
        }

        /// <summary>
        /// Busy between Hit's increment and the matching OnComplete decrement, that is, while any
        /// flyer is still in flight.
        /// </summary>
        bool IBoardActivity.IsExecuting
        {
            get => picturesFlying > 0;
        }

        event EventHandler IBoardActivity.OnExecutingChanged
        {
            add => onExecutingChanged += value;
            remove => onExecutingChanged -= value;
        }
    }
}
