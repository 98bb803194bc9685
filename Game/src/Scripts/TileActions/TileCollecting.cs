/*
 * Runs a tile's collection in two phases. The hit phase hits every IHittable on the object and
 * plays the hit animation, VFX and audio. The collect phase raises the tile's being-collected
 * event, plays pop VFX and audio, hides the meshes, optionally sends objective flyers and finally
 * hands the tile animation to SkillCharge. Within OnTileAction, the callback stored by Init is
 * invoked either when the flyers land (if CreateObjectiveFlyer is set) or from the SkillCharge
 * callback otherwise. Both phases read the callback, conditions and provider type that Init
 * stores.
 */
using System;
using System.Linq;
using Game.Components;
using Ixtarex.Engine;
using Game.Flyer;
using Game.Scripts.Conditions;
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Util;
using Ixtarex.VSS;
using static Game.Scripts.Events.EventManager;
using Game.CharacterSkills;
using Ixtarex.Logs;

namespace Game.Scripts.TileActions
{
    [Component("Scripts/TileCollecting", true)]
    public class TileCollecting : TileAction
    {
        /// <summary>
        /// Called with a tile tag once the visible collection is over. It may be null, and every
        /// call site uses ?.Invoke.
        /// </summary>
        private Action<string> onCollectionAnimationComplete;
        /// <summary>
        /// Targets for objective flyers, also passed to CameraTile.Hit. Null entries and destroyed
        /// conditions are skipped when flyers are made.
        /// </summary>
        private Condition[] conditions;
        
        /// <summary>
        /// When true, the collect phase sends flyers, and their landing, not the SkillCharge
        /// callback, reports the animation as done.
        /// </summary>
        public bool CreateObjectiveFlyer { get; private set; }
        
        public void Init(
            Time? delay,
            Action<Tile> onCollectionComplete,
            bool createObjectiveFlyer,
            Action<string> onCollectionAnimationComplete,
            ClusterProviderType providerType = ClusterProviderType.User,
            TileCollectionCondition[] conditions = null)
        {
            // The base overload receives delay, completion callback and provider type, so the
            // WillBeDestroyed check below runs after base setup.
            Init(delay, onCollectionComplete, providerType);
            CreateObjectiveFlyer = createObjectiveFlyer;
            this.onCollectionAnimationComplete = onCollectionAnimationComplete;
            this.conditions = conditions;

            // The started event fires only for tiles that will both fly to an objective and be
            // destroyed. It is raised with the same Tile.Tag that the flyers later pass to the
            // completion callback.
            if (createObjectiveFlyer && WillBeDestroyed())
            {
                GetEventManager().OnTileCollectionAnimationStarted?.Invoke(Tile.Tag);
            }
        }

        protected override void OnTileActionIntermezzo()
        {
            // Hit returns bool?. A missing CameraTile gives null and the hit goes on; only an
            // explicit false stops this phase, skipping hittables, VFX and audio.
            var canCompleteCollection = GetComponent<CameraTile>()?.Hit(onCollectionAnimationComplete, conditions);
            if (canCompleteCollection == false)
                return;

            var hittables = GetComponents<IHittable>();
            // Each hittable receives the provider type given to Init, for example User by default
            // or Skill when collected by a skill.
            hittables.ForEach(hittable => hittable.Hit(providerType));
            
            StartHitVfx();
            
            if (!string.IsNullOrEmpty(Tile.HitAudioAction))
            {
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(Tile.HitAudioAction);
            }
        }

        protected override void OnTileAction()
        {
            // The being-collected event fires before meshes are hidden and flyers start. The
            // animation step runs last because its callback may report completion.
            TriggerTileAction();

            StartEffects();

            if (CreateObjectiveFlyer)
            {
                string flyerTemplate = GetFlyerTemplateName();
                CreateTileObjectiveFlyer(flyerTemplate, GameObject.WorldPosition);
            }

            PlayTileAnimationOnTileAction();
        }

        protected string GetFlyerTemplateName()
        {
            // A tag missing from the item table leaves itemData null, so the method returns a null
            // template name.
            var itemDataTable = World.GetGlobalComponent<DataTables.ItemDataTable>();
            itemDataTable.Items.TryGetValue(Tile.Tag, out DataTables.ItemData itemData);
            
            var flyerTemplateName = itemData?.FlyerTemplate;
            return flyerTemplateName;
        }
        
        protected void CreateTileObjectiveFlyer(string flyerTemplate, Vector3 startWorldPosition)
        {
            // The pattern match binds the filtered list to tileConditions. A null array, or one
            // whose entries are all null or destroyed, falls through to the single flyer aimed at
            // the tile's tag.
            if (conditions?.Where(c => c != null).Where(c => !c.Destroyed).ToList() is { } tileConditions && 
                tileConditions.Any())
            {
                // Input is blocked only while OpenCloseItem tiles are in the safe area, and the
                // scope is disposed when the last flyer lands.
                var hasOpenCloseTilesOnBoard = World.GetGlobalComponent<Level>().TilesOnStageInSafeArea
                        .Any(tile => tile.GetComponent<OpenCloseItem>() != null);

                InputBlockScope inputBlockScope = null;
                if (hasOpenCloseTilesOnBoard)
                {
                    inputBlockScope = World.GetGlobalComponent<InputHandler>()
                        .BlockInput();   
                }
                
                // A shared countdown captured by every flyer's OnComplete. With 3 conditions it
                // goes 3, 2, 1, 0, and only the third landing invokes the callback and disposes
                // the input block.
                var remainingCompleteConditions = tileConditions.Count;

                foreach (Condition condition in tileConditions)
                {
                    // A TileCollectionCondition may name its own FlyerTarget. Other conditions, or
                    // a null target, fall back to the condition's GameObject.
                    var flyerTarget = new FlyerPosition(
                        (condition as TileCollectionCondition)?.FlyerTarget ?? condition.GameObject);
                    
                    // Each field comes from the tile's FlyerParamsOverride when present. Otherwise
                    // it takes the defaults: GameSettings fly speed, zero durations and delays,
                    // SmoothStep, random offset on and top layer on.
                    EventManager.FlyerParameters flyerParams = new EventManager.FlyerParameters
                    {
                        TemplateFilename = flyerTemplate,
                        PathTemplateFilename = Tile.FlyerParamsOverride?.PathTemplateFilename,
                        StartPosition = new FlyerPosition(startWorldPosition),
                        TargetPosition = flyerTarget,
                        FlySpeed = Tile.FlyerParamsOverride?.FlySpeed ?? World.GetGlobalComponent<GameSettings>().TileFlySpeed,
                        FlyDurationOverride = Tile.FlyerParamsOverride?.FlyDurationOverride ?? Time.Zero,
                        IntroDelay = Tile.FlyerParamsOverride?.IntroDelay ?? Time.Zero,
                        OutroDelay = Tile.FlyerParamsOverride?.OutroDelay ?? Time.Zero,
                        MovementType = Tile.FlyerParamsOverride?.MovementType ?? EventManager.FlyerParameters.FlyerMovementType.SmoothStep,
                        UseRandomOffsetCurve = Tile.FlyerParamsOverride?.UseRandomOffsetCurve ?? true,
                        SfxAction = Tile.FlyerParamsOverride?.SfxAction,
                        TopLayer = Tile.FlyerParamsOverride?.TopLayer ?? true,
                        OnComplete = () =>
                        {
                            --remainingCompleteConditions;
                            // Impact VFX is created once per landing, at that flyer's own target.
                            if (!string.IsNullOrEmpty(Tile.ImpactVfxTemplateName))
                            {
                                GetEventManager().CreateVFX?.Invoke(Tile.ImpactVfxTemplateName, flyerTarget, default);
                            }

                            if (remainingCompleteConditions <= 0)
                            {
                                onCollectionAnimationComplete?.Invoke(Tile.Tag);
                                inputBlockScope?.Dispose();
                            }
                        },
                        DisableRotation = Tile.FlyerParamsOverride?.DisableRotation ?? false
                    };
                    
                    GetEventManager().CreateFlyer?.Invoke(flyerParams, null);

                    // Collect audio plays once per TileCollectionCondition when its flyer is
                    // launched, not when it lands.
                    if (condition is TileCollectionCondition tileCollectionCondition)
                    {
                        if(!string.IsNullOrEmpty(tileCollectionCondition.OnCollectAudioAction))
                        {
                            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(tileCollectionCondition.OnCollectAudioAction);
                        }
                    }
                }
            }
            else
            {
                // With no live conditions, one flyer targets the tile's tag position and its
                // landing reports completion directly. No input block or impact VFX is used on
                // this path.
                GetEventManager().CreateFlyer?.Invoke(new EventManager.FlyerParameters
                {
                    TemplateFilename = flyerTemplate,
                    PathTemplateFilename = Tile.FlyerParamsOverride?.PathTemplateFilename,
                    StartPosition = new FlyerPosition(startWorldPosition),
                    TargetPosition = new FlyerPosition(Tile.Tag),
                    FlySpeed = Tile.FlyerParamsOverride?.FlySpeed ?? World.GetGlobalComponent<GameSettings>().TileFlySpeed,
                    FlyDurationOverride = Tile.FlyerParamsOverride?.FlyDurationOverride ?? Time.Zero,
                    IntroDelay = Tile.FlyerParamsOverride?.IntroDelay ?? Time.Zero,
                    OutroDelay = Tile.FlyerParamsOverride?.OutroDelay ?? Time.Zero,
                    MovementType = Tile.FlyerParamsOverride?.MovementType ?? EventManager.FlyerParameters.FlyerMovementType.SmoothStep,
                    UseRandomOffsetCurve = Tile.FlyerParamsOverride?.UseRandomOffsetCurve ?? true,
                    SfxAction = Tile.FlyerParamsOverride?.SfxAction,
                    TopLayer = Tile.FlyerParamsOverride?.TopLayer ?? true,
                    OnComplete = () =>
                    {
                        onCollectionAnimationComplete?.Invoke(Tile.Tag);
                    },
                    IntroPosition = Tile.FlyerParamsOverride?.IntroPosition
                }, null);
            }
        }

        protected void PlayTileAnimationOnTileAction()
        {
            // Tag and explosive are captured before SkillCharge.OnTileAction is called; the tag
            // comes from the Tag component and is null if it is absent.
            var tileTag = GetComponent<Tag>()?.TagName;
            var explosive = GetComponent<Explosive>();
            
            World.GetGlobalComponent<SkillCharge>().OnTileAction(Tile, () =>
            {
                if (explosive != null)
                {
                    explosive.PlayExplodeAnimation();
                }
                
                // When flyers were made, their landing reports completion instead, so the callback
                // is not invoked from both places.
                if (!CreateObjectiveFlyer)
                {
                    onCollectionAnimationComplete?.Invoke(tileTag);
                }
            });
        }

        protected virtual void StartEffects()
        {
            StartCollectingVfx();
            // Meshes are hidden after the pop VFX is created.
            Tile.DisableMeshes();
            
            if (!string.IsNullOrEmpty(Tile.CollectAudioAction))
            {
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(Tile.CollectAudioAction);
            }
        }

        protected virtual void StartCollectingVfx()
        {
            string vfxTemplateName = GetPopVfxTemplateName();
            // VfxCreated is applied to the new VFX object so it can take on the tile's look.
            CreateVfx(vfxTemplateName, modifier:VfxCreated);
        }

        protected void CreateVfx(string vfxTemplateName, Vector3? position = null, Action<GameObject> modifier = null)
        {
            // Null or empty names create nothing. The default position is this object's world
            // position at the time of the call.
            if (!string.IsNullOrEmpty(vfxTemplateName))
            {
                GetEventManager().CreateVFX?.Invoke(vfxTemplateName, position ?? GameObject.WorldPosition, modifier);
            }
        }

        protected virtual void TriggerTileAction()
        {
            Tile.InvokeBeingCollected();
        }
        
        protected EventManager GetEventManager() => World.GetGlobalComponent<EventManager>();

        private string GetPopVfxTemplateName()
        {
            DestructibleItem destructibleItem = Tile.GetComponent<DestructibleItem>();
            // A DestructibleItem's CurrentHitVfx takes precedence over the tile's
            // PopVfxTemplateName.
            return destructibleItem != null ? destructibleItem.CurrentHitVfx : Tile.PopVfxTemplateName;
        }

        private void StartHitVfx()
        {
            string animationName = GetHitAnimationName();
            // The default name is "hit", and a CyclingIndestructible can replace it. An empty
            // replacement skips both the animation trigger and the hit VFX.
            if (!string.IsNullOrEmpty(animationName))
            {
                var animationActivator = Tile.GetComponent<ITileCollectingAnimationActivator>();
                animationActivator?.TriggerEvent(animationName);
						
                string vfxTemplateName = GetHitVfxTemplateName();
                CreateVfx(vfxTemplateName, modifier:VfxCreated);
            }
        }

        private string GetHitAnimationName()
        {
            var animationName = "hit";
            CyclingIndestructible cyclingIndestructible = Tile.GetComponent<CyclingIndestructible>();
            if (cyclingIndestructible != null)
            {
                animationName = cyclingIndestructible.HitAnimName;
            }
			
            return animationName;
        }

        private string GetHitVfxTemplateName()
        {
            // Same precedence as for pop VFX, found by scanning AllComponents: a
            // DestructibleItem's CurrentHitVfx wins over the tile's HitVfxTemplateName.
            DestructibleItem destructibleItem = Tile.GameObject.AllComponents.Where(component => component is DestructibleItem).
                FirstOrDefault() as DestructibleItem;
            return destructibleItem != null ? destructibleItem.CurrentHitVfx : Tile.HitVfxTemplateName;
        }

        private void VfxCreated(GameObject vfxObject)
        {
            // A tile-provided modifier replaces the default handling. Otherwise the tile
            // material's TexOffset is copied to the VFX material named "ball_erosion", so both use
            // the same texture offset.
            if (Tile.PopVfxModifier != null)
            {
                Tile.PopVfxModifier(vfxObject);
            }
            else if (Tile.TileMaterial != null)
            {
                var tileFrame = (Vector2)Tile.TileMaterial.GetPropertyValue("TexOffset");
                var errorOverride =
                    vfxObject.EnumerateMaterialComponents().Where(m => m.Name == "ball_erosion").FirstOrDefault();
                errorOverride?.SetPropertyValue("TexOffset", tileFrame);
            }
            
            // Runs whether or not a modifier was used, passing the VFX object to any
            // MeshChangingDestructibleItem on the tile.
            Tile.GameObject.GetComponent<MeshChangingDestructibleItem>()?.ChangeBodyForVfxDuration(vfxObject);
        }
    }
}
