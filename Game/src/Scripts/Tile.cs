/*
 * A board piece component that holds the tile's gameplay flags, its visual mesh and its attached
 * objects, and passes collection, replacement, shuffle, discard and reset notifications to those
 * attachments and to event subscribers. OnCreate caches the "Mesh" child, its "mat_balls"
 * material, the rigid body, the tag and whether a Powerup component is present. OnStart then
 * resets the visual state and any pending texture-offset coroutine, and reports the collect value
 * through EventManager. Magnetic or OCB protection overrides the stored tappable, shuffleable and
 * explodable settings. Collection after a skill is deferred by subscribing CollectTile to the
 * skill-over event; CollectTile unsubscribes itself and hands the tile to Level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Engine;
using Game.Scripts.BoardElements;
using Game.Scripts.Events;
using System.Linq;
using Game.Scripts.Powerups;
using Game.Components;
using Game.BoardEffects;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Scripts
{
    [Component("Scripts/Tile")]
    public class Tile : BoardElement, IPointerDownHandler, ICollectable, IDarkenable
    {
        const string kPropertiesCategory = "Properties";

        #region fields
        /// <summary>
        /// Last Y texture offset requested through SetTexOffsetY. It lets repeated requests for the
        /// same value return early, and OnStart resets it to 0.
        /// </summary>
        private float newOffsetY = 0f;
        /// <summary>
        /// The next three fields are raw settings; their public getters also return false while the
        /// tile is protected.
        /// </summary>
        private bool isTappable = true;
        private bool shuffleable = true;
        private bool explodable = true;
        private bool isSensitive = false;
        private RigidBody2D rigidBody;
        private Collider2D collider;
        /// <summary>
        /// Pending delayed texture-offset change. It is cancelled whenever a new offset is
        /// requested and whenever OnStart runs.
        /// </summary>
        private Coroutine coroutine;

        /// <summary>
        /// These attachments will be attached in Unity editor only in the specific cases where they make sense.
        /// But if these attachments need to be used from code, they should be indeed attached from code rather than from editor.
        /// </summary>
        private List<Attachment> attachments = new List<Attachment>();
        /// <summary>
        /// Captured in OnCreate so that every OnStart can put the mesh back at its initial local
        /// position; it is zero when there is no mesh.
        /// </summary>
        private Vector3 meshObjStartLocalPosition;
        #endregion

        #region primitive properties
        public float OriginZPosition { get; set; }
        /// <summary>
        /// Render layers as they were at creation; RestoreRenderLayer writes them back after a
        /// skill has changed them.
        /// </summary>
        public string BaseRenderLayers { get; private set; }
        public List<Attachment> Attachments
        {
            get { return attachments; }
            // Null assignments are ignored, so Attachments is never null.
            set { if (value != null) attachments = value; }
        }
        /// <summary>
        /// True while the tile is held by a magnet or by OCB. It masks IsTappable, Shuffleable and
        /// Explodable, but not IsSensitive.
        /// </summary>
        public bool IsProtected => IsInMagnetic || IsInOCB;

        public bool IsInMagnetic { get; set; } = false;

        public bool IsInOCB { get; set; } = false;

        public bool IsTiedUp { get; set; } = false;

#pragma warning disable
        [Category(kPropertiesCategory)]
        public bool IsTappable
        {
            get
            {
                // Example: with isTappable true and IsInMagnetic true, this returns false.
                return !IsProtected && isTappable;
            }
            set
            {
                isTappable = value;
            }
        }


        /// <summary>
        /// Same stored flag as IsTappable, but without the protection check.
        /// </summary>
        public bool IsTappableWithoutMagnet => isTappable;

        [Category(kPropertiesCategory)]
        [Description("Is the fail-safe shuffle algorithm allowed to shuffle this tile?")]
        public bool Shuffleable
        {
            get
            {
                return !IsProtected && shuffleable;
            }
            set
            {
                shuffleable = value;
            }
        }

        [Category(kPropertiesCategory)]
        [Description("Will it explode/collected by nearby bombs?")]
        public bool Explodable
        {
            get
            {
                return !IsProtected && explodable;
            }
            set
            {
                explodable = value;
            }
        }

        [Description("Is affected by nearby collected tiles?")]
        [Category(kPropertiesCategory)]
        public bool IsSensitive
        {
            get
            {
                return isSensitive;
            }
            set
            {
                isSensitive = value;
            }
        }

        [Category(kPropertiesCategory)]
        [Description("Scarce tiles can be only collected by popping")]
        public bool IsScarce { get; set; }

        [Description("Is it blocking explosions?")]
        [Category(kPropertiesCategory)]
        public bool IsBlockingExplosion { get; set; } = false;

        [Category(kPropertiesCategory)]
        [Description("Can this tile be replaced by for eg. a booster")]
        public bool IsReplaceable { get; set; } = true;

        [Description("Audio action played on collect")]
        [Category(kPropertiesCategory)]
        public string CollectAudioAction { get; set; }

        [Category(kPropertiesCategory)]
        [Description("Audio action played on hit")]
        public string HitAudioAction { get; set; }

        [Category(kPropertiesCategory)]
        [FileName("All", "*.tx")]
        public string SkillChargeFlyerTemplateName { get; set; }

        public bool IsBeingCollected { get; private set; }
        public bool IsBeingCollectedBySkill { get; set; }
        public bool IsClickThrough { get; set; } = false;

        public bool Indestructible { get; set; } = false;

        public bool IsFakeTile { get; set; } = false;

		public bool PreserveStateInContainer { get; set; } = false;

        public bool IsDarkenable { get; set; } = true;

        public bool IsBlockingOnlyVertical { get; set; } = false;

        #region events
        public event Action<Tile> OnBeingCollected;
        public event Action<Tile> OnBeingDiscarded;
        public event Action<Tile> OnBeingShuffled;
        public event Action<Tile> OnAfterShuffled;
        public event Action<Tile> OnBeingReset;
        #endregion

        #region useful aliases
        public Collider2D Collider
        {
            get
            {
                if (collider == null)
                {
                    // Picks the single non-trigger collider; SingleOrDefault throws if more than
                    // one matches. A null result is not cached, so the lookup runs again on the
                    // next access.
                    collider = GetComponents<Collider2D>().SingleOrDefault(c => !c.IsTrigger);
                }
                return collider;
            }
        }

        public RigidBody2D RigidBody
        {
            get
            {
                if (rigidBody == null)
                {
                    rigidBody = GetComponent<RigidBody2D>();
                }
                return rigidBody;
            }
        }

        public int CollectValue => 1;

        public float Radius { get; internal set; } = 0;
        public MaterialComponent TileMaterial { get; private set; }

        public bool DestroyAfterStageLeave { get; set; } = false;
        public bool IsPowerup { get; private set; } = false;
        public bool IsPreLevelBooster { get; set; } = false;

        #endregion

        #region logic-based properties for behaviours

        /// <summary>
        /// Protected tiles still count as balls even though IsTappable is false for them; sensitive
        /// tiles, powerups and destroyed tiles never do.
        /// </summary>
        public bool IsBall =>
            (IsTappable || IsProtected)
            && !IsSensitive
            && !IsPowerup
            && !Destroyed;

        //Want to ignore charge station, in order to drag it
        public bool IsObstacle => rigidBody != null && rigidBody.BodyType != RigidBodyType2D.Dynamic;

        public bool ExcludedInCharacterSkill { get; set; } = false;

        /// <summary>
        /// Checks for the component on every access rather than caching the result.
        /// </summary>
        public bool HasAction => GameObject.HasComponent<TileAction>();
        #endregion

        #region eventual energy expenditure skill fields
        public string HitVfxTemplateName { get; set; }
        public string PopVfxTemplateName { get; set; }
        public string ReplaceVfxTemplateName { get; set; }
        public string ImpactVfxTemplateName { get; set; }
        public Action<GameObject> PopVfxModifier { get; set; }
        public EventManager.FlyerParameters FlyerParamsOverride { get; set; } = null;
        public bool GeneratedByDiscoBall { get; internal set; } = false;
        #endregion

        #endregion

        #region initialization
        protected override void OnCreate()
        {
            // Read before anything else can change the layers, so that RestoreRenderLayer returns
            // to the creation-time value.
            BaseRenderLayers = GameObject.RenderLayers;

            // Get our reference to our mesh gameobject.
            MeshObj = GameObject.GetChildByName("Mesh");
            TileLightUp = GameObject.GetComponent<TileLightUp>();

            // Grab our Cached tile material
            TileMaterial = MeshObj?.AllComponents.OfType<MaterialComponent>().FirstOrDefault(x => x.Name == "mat_balls");

            // Get our Cached Rigidbody2D
            rigidBody = GetComponent<RigidBody2D>();

            // Cache our items
            tag = GetComponent<Tag>();

            // Evaluated once here; later changes to the components do not update IsPowerup.
            IsPowerup = GetComponent<Powerup>() != null;

            meshObjStartLocalPosition = MeshObj?.LocalPosition ?? Vector3.Zero;
        }

        public override void OnStart()
        {
            // Recomputed on every start from whichever collider is current.
            Radius = CalculateRadius();
            //Enable all Mesh Components
            if (MeshObj != null)
            {
                MeshObj
                    .AllComponents
                    .OfType<MeshComponent>()
                    .Where(mesh => !mesh.IsEditorOnly())
                    .ForEach(mesh => mesh.Enabled = true);

                //position mesh object
                MeshObj.LocalPosition = meshObjStartLocalPosition;
                // Recorded after the mesh has been moved back to its start position, so the origin
                // Z reflects that position.
                OriginZPosition = MeshObj.LocalPosition.Z;
            }

            IsBeingCollected = false;
            IsBeingCollectedBySkill = false;

            // A delayed offset left over from an earlier run is cancelled so it cannot apply after
            // the restart.
            if (coroutine != null)
            {
                coroutine.Cancel();
                coroutine = null;
            }

            // With this reset, a later SetTexOffsetY(0) is skipped as unchanged, while any
            // non-zero request goes through.
            newOffsetY = 0;

            //Reset single tile darkening
            ResetDarkening();

            // Reports this tile's collect value (always 1), keyed by its tag.
            World.GetGlobalComponent<EventManager>().OnCollectValueChanged?.Invoke(Tag, CollectValue);
        }
        #endregion

        #region destruction
        public override void OnStop()
        {
            var eventManager = GetEventManager();
            // Drops any subscription made by CollectOnSkillOver, so a stopped tile is not
            // collected when the skill ends.
            eventManager.OnSkillOverTotally -= CollectTile;
        }
        #endregion

        #region utility functions
        public void SetVisualWorldPosition(Vector3 pos)
        {
            // Only attachments marked Movable follow the mesh, and they are placed at the mesh's
            // world position. The list is copied before the loop.
            MeshObj.WorldPosition = pos;
            foreach (var attachment in Attachments.Where(x => x.Movable).ToList())
            {
                attachment.GameObject.WorldPosition = MeshObj.WorldPosition;
            }
        }

        /// <summary>
        /// Unlike the world-space version, this moves every attachment regardless of Movable,
        /// copying the mesh's local position into each attachment's local position.
        /// </summary>
        public void SetVisualLocalPosition(Vector3 pos)
        {
            MeshObj.LocalPosition = pos;
            foreach (var attachment in Attachments)
            {
                attachment.GameObject.LocalPosition = MeshObj.LocalPosition;
            }
        }

        public void Detach(Attachment attachment)
        {
            Attachments.Remove(attachment);
        }

        public void Attach(Attachment attachment, bool preservePosition = false)
        {
            // Disposed objects and attachments already in the list are ignored, so attaching twice
            // has no effect.
            if (attachment.GameObject.IsNullOrDisposed())
            {
                return;
            }
            if (Attachments.Contains(attachment))
            {
                return;
            }

            // The world position is read before reparenting so that it can be restored afterward
            // when preservePosition is set.
            var objectPosition = attachment.GameObject.WorldPosition;

            Attachments.Add(attachment);
            attachment.GameObject.Parent = GameObject;

            if (preservePosition)
            {
                attachment.GameObject.WorldPosition = objectPosition;
            }
            else
            {
                // Without preservePosition, the attachment is placed at the tile's origin.
                attachment.GameObject.LocalPosition = Vector3.Zero;
            }
        }

        /// <summary>
        /// Each attachment goes through the single overload with preservePosition false. OnAttach
        /// is not called here; ReplaceAttachments does that.
        /// </summary>
        public void Attach(List<Attachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                Attach(attachment);
            }
        }

        public void OnPointerDown()
        {
            // A disposed tile ignores taps; otherwise the tap goes to FreeBlastTapLogic if that
            // global component exists.
            if (GameObject.IsDisposed())
            {
                return;
            }

            var tlogic = World.GetGlobalComponent<FreeBlastTapLogic>();
            tlogic?.OnTilePointerDown(this);
        }

        public void SetTexOffsetY(float offsetY)
        {
            // Returns early when there is no material or when the request equals the last
            // requested offset.
            if (TileMaterial == null || newOffsetY == offsetY)
            {
                return;
            }

            // Any delayed change still waiting is cancelled, so the latest request always wins.
            coroutine?.Cancel();
            coroutine = null;

            // The X component of the current TexOffset is kept and only Y is replaced.
            var current = (Vector2)TileMaterial.GetPropertyValue("TexOffset");
            current.Y = offsetY;

            // Zero is applied at once, while a non-zero offset waits TimeToShowPowerupHint.
            // Example: SetTexOffsetY(0.5) starts the wait; SetTexOffsetY(0) before it ends cancels
            // it and sets Y to 0 immediately.
            if (offsetY == 0f)
            {
                TileMaterial.SetPropertyValue("TexOffset", current);
            }
            else
            {
                coroutine = GameObject.AddComponent<Coroutine>(SetTexOffset(current));
            }

            newOffsetY = offsetY;
        }

        public float CalculateRadius()
        {
            // A circle gives its radius and a box gives its half-diagonal, so a size of (2,2)
            // becomes (1,1) with length about 1.414. A polygon gives the mean distance of its
            // points from the origin, no collider gives 0, and any other collider type throws.
            switch (Collider)
            {
                case CircleCollider2D c: return c.Radius;
                case BoxCollider2D b: return (b.Size / 2).Length;
                case PolygonCollider2D poly: return poly.Points.Select(p => p.Length).Average();
                case null: return 0;
                default:
                    throw new NotSupportedException($"Collider type {Collider.GetType().Name} is not supported for tiles!");
            }
        }

        public bool HasTag(string target)
        {
            // True if the tile's own tag or any attachment's tag matches.
            return (Tag == target) || Attachments.Any(t => t.Tag == target);
        }

        public void InvokeBeingCollected()
        {
            // Attachments are notified first, over a copy of the list, so they may detach during
            // the callback. The collected flag and the event follow.
            Attachments.ToList().ForEach(x => x.OnBeingCollected(this));
            IsBeingCollected = true;
            OnBeingCollected?.Invoke(this);
        }

        public void InvokeBeingReplaced()
        {
            // Marks the tile and raises the same event as collection, but does not notify
            // attachments.
            IsBeingCollected = true;
            OnBeingCollected?.Invoke(this);
        }

        public void InvokeBeingDiscarded()
        {
            OnBeingDiscarded?.Invoke(this);
        }

        public void InvokeBeingShuffled(Tile destinationTile)
        {
            // The attachments notified are the destination tile's, and each receives this tile as
            // the argument.
            destinationTile.Attachments.ToList().ForEach(x => x.OnBeingShuffled(this));
            OnBeingShuffled?.Invoke(this);
        }

        public void InvokeAfterShuffled()
        {
            Attachments.ToList().ForEach(x => x.OnAfterShuffled());
            OnAfterShuffled?.Invoke(this);
        }

        public bool IsSleeping()
        {
            //some tiles don't have a rigidbody (charging station)
            if (rigidBody == null)
            {
                return false;
            }

            //Special case for jam tiles
            if (rigidBody.BodyType != RigidBodyType2D.Dynamic)
            {
                return true;
            }

            return rigidBody.IsSleeping();
        }

        public void ResetRigidBody()
        {
            // Velocity is zeroed only for an existing, active body, but the reset event is raised
            // in every case.
            if (rigidBody?.Active ?? false)
            {
                rigidBody.LinearVelocity = Vector2.Zero;
            }
            OnBeingReset?.Invoke(this);
        }

        /// <summary>
        /// Reverses OnStart's mesh enabling; editor-only meshes are left untouched in both places.
        /// </summary>
        public void DisableMeshes() =>
            MeshObj?
                .AllComponents
                .OfType<MeshComponent>()
                .ForEach(mesh =>
                {
                    if (!mesh.IsEditorOnly())
                    {
                        mesh.Enabled = false;
                    }
                });

        private IEnumerator SetTexOffset(Vector2 offset)
        {
            // The deadline is current world time plus the hint delay; the loop polls once per
            // frame until it passes, then applies the offset.
            var trigger = this.World.TotalTime  + World.GetGlobalComponent<GameSettings>().TimeToShowPowerupHint;
            while (World.TotalTime < trigger)
                yield return null;

            TileMaterial.SetPropertyValue("TexOffset", offset);
        }
        
        #endregion

        #region Single darkening
        public TileLightUp TileLightUp { get; set; }

        /// <summary>
        /// Called when we want to darken a single tile.
        /// </summary>
        public void DarkenTile()
        {
            // Does nothing for non-darkenable tiles. Otherwise it affects both the items of a
            // Container component, if present, and the mesh.
            if(IsDarkenable)
            {
                GetComponent<Container>()?.SetItemFadeToColorEnabled(true);
                MeshObj?.SetFadeToColorEnabled(true);
            }
        }

        /// <summary>
        /// Called when want to remove darkening from a single tile
        /// </summary>
        public void ResetDarkening()
        {
            if(IsDarkenable)
            {
                GetComponent<Container>()?.SetItemFadeToColorEnabled(false);
                MeshObj?.SetFadeToColorEnabled(false);
            }
        }

        /// <summary>
        /// Sets only the fade colour; DarkenTile and ResetDarkening switch the fade on and off.
        /// </summary>
        public void SetTileFadeColor(Color fadeTo)
        {
            if(IsDarkenable)
            {
                GetComponent<Container>()?.SetItemFadeColor(fadeTo);
                MeshObj?.SetFadeToColorShaderParam(fadeTo);
            }
        }

        public void ReplaceMeshObj(GameObject itemToShow)
        {
            // The old mesh is destroyed and the new object becomes the tile's mesh child. Origin
            // Z, the powerup base scale and the cached material are refreshed, and TileLightUp is
            // reinitialised last so it sees the new mesh.
            MeshObj.Destroy();
            MeshObj = itemToShow;
            OriginZPosition = MeshObj.LocalPosition.Z;
            itemToShow.Parent = GameObject;

            if (GetComponent<Powerup>() is Powerup powerup)
            {
                powerup.PowerupBaseScale = MeshObj.LocalScale;
            }

            // Grab our Cached tile material
            TileMaterial = MeshObj?.AllComponents.OfType<MaterialComponent>().FirstOrDefault(x => x.Name == "mat_balls");
            TileLightUp.Init();
        }
        #endregion

        internal void ReplaceAttachments(Tile tileToReplace)
        {
            // Moves the other tile's attachments here, snapping each to this tile's origin. The
            // old tile's attachments then get OnDetach and its list is cleared. Finally every
            // attachment now on this tile, including ones it already had, gets OnAttach.
            Attach(tileToReplace.Attachments);
            tileToReplace
                .Attachments
                .ToList()
                .ForEach(x => x.OnDetach(tileToReplace));
            tileToReplace.Attachments.Clear();
            Attachments.ToList().ForEach(x => x.OnAttach(this));
        }

        #region Tile visuals & tile collection animations

        private EventManager GetEventManager() => World.GetGlobalComponent<EventManager>();

        public void CollectOnSkillOver(ClusterProviderType clusterProviderType)
        {
            // Removing before adding keeps the subscription single, even when this is called
            // several times during one skill.
            var eventManager = GetEventManager();
            eventManager.OnSkillOverTotally -= CollectTile;
            eventManager.OnSkillOverTotally += CollectTile;
        }

        /// <summary>
        /// Tile who is selected by skill, when skill
        /// is ending, will lose all the render layers.
        /// </summary>
        public void RestoreRenderLayer()
        {
            // Restores the render layers captured in OnCreate.
            GameObject.RenderLayers = BaseRenderLayers;
        }

        void CollectTile()
        {
            var eventManager = GetEventManager();
            // Unsubscribes first, so each subscription collects the tile at most once, and then
            // collects it through Level with zero delay as a skill collection.
            eventManager.OnSkillOverTotally -= CollectTile;
            var level = World.GetGlobalComponent<Level>();
            level.CollectTile(this, Time.Zero, ClusterProviderType.Skill);
        }
        #endregion
    }
}
