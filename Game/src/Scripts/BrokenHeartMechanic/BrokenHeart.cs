/*
 * Joins two heart pieces of opposite type when their trigger colliders meet. The piece that
 * detects the contact disables both tiles, lifts both meshes to a shared z, and moves each toward
 * their midpoint while the join clip plays. That piece alone listens to its animator: a "join"
 * event spawns a collection flyer, and "clipEnd" discards both tiles from the level without
 * further effects. IsMatched on both pieces keeps a pair, or either piece, from being joined
 * twice.
 */
namespace Game.Scripts.BrokenHeartMechanic
{
    using System;
    using System.Collections.Generic;
    using Game.DataTables;
    using Game.Flyer;
    using Game.Transitions;
    using Game.Utils;
    using Game.Scripts.BoardElements;
    using Game.Scripts.Events;
    using Ixtarex.Engine;

    public class BrokenHeart : Ixtarex.Engine.Component, Game.BoardElements.IBoardActivity, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Backing delegate for OnExecutingChanged, combined and removed by the event accessors
        /// below.
        /// </summary>
        private System.EventHandler onExecutingChanged;
        /// <summary>
        /// Partner tile, set only on the piece whose TriggerEntered started the join.
        /// DiscardBrokenHearts needs it.
        /// </summary>
        private Game.Scripts.Tile joinedTile;

        public Game.Scripts.Tile Tile { get; set; }

        /// <summary>
        /// Animator component
        /// </summary>
        public EmbeddedAnimatorComponent Animator { get; set; }

        /// <summary>
        /// Collider component of the tile
        /// </summary>
        public Collider2D Collider { get; set; }

        public string ConnectedVFXTemplateName { get; set; }
        public string FlyerObjectTemplateName { get; set; }
        public string FlyerObjectTag { get; set; }

        public string JoinAnimationClipName { get; set; }

        /// <summary>
        /// Set by StartJoining on both pieces. TriggerEntered refuses any piece where it is already
        /// true.
        /// </summary>
        public bool IsMatched { get; set; }
        /// <summary>
        /// When true, StartJoining disables the tile's rigid body; when false, it enables it.
        /// </summary>
        public bool DisableRigidBodies { get; set; }
        /// <summary>
        /// Duration of the move to the midpoint.
        /// </summary>
        public float MergingTimeInSeconds { get; set; }
        /// <summary>
        /// Z value both meshes are set to before moving, which also fixes the midpoint's z.
        /// </summary>
        public float JoiningZPosition { get; set; }

        /// <summary>
        /// Only a Left and a Right piece can join; two pieces of the same type never do.
        /// </summary>
        public HeartPiece PieceType { get; set; }

        /// <summary>
        /// Returns true if the owner is executing
        /// </summary>
        public bool IsExecuting 
        {
            // True only while the tile's GameObject exists, it has a rigid body, and its speed
            // exceeds 0.1. A velocity length of 0.05 gives false.
            get
            {
                return !this.Tile.GameObject.IsNullOrDisposed() && this.Tile.RigidBody != null && this.Tile.RigidBody.LinearVelocity.Length > 0.1f;
            }
        }

        public event System.EventHandler OnExecutingChanged
        {
            add { this.onExecutingChanged = this.onExecutingChanged + value; }
            remove { this.onExecutingChanged = this.onExecutingChanged - value; }
        }
        /// <summary>
        /// Subscribed here and removed in OnStop, so no triggers are handled while stopped.
        /// </summary>
        public override void OnStart()
        {
            this.Collider.OnTriggerEnter2D += TriggerEntered;
        }

        public override void OnStop()
        {
            this.Collider.OnTriggerEnter2D -= TriggerEntered;
        }

        public enum HeartPiece
        {
            Left,
            Right
        }

        /// <summary>
        /// Marks the piece matched and sets the rigid body state. It then plays the join clip and
        /// builds a linear world-space transition that moves the mesh from the GameObject's world
        /// position to centerPoint over MergingTimeInSeconds.
        /// </summary>
        public void StartJoining(Vector3 centerPoint)
        {
            this.IsMatched = true;
            this.Tile.RigidBody.Enabled = !this.DisableRigidBodies;
            this.Animator.CurrentClipName = JoinAnimationClipName;
            Game.Transitions.Transitioning.Builder.Position(this.Tile.MeshObj, ReferenceMode.World)
                .From(this.Tile.GameObject.WorldPosition)
                .To(centerPoint)
                .Duration(Time.FromSeconds(this.MergingTimeInSeconds))
                .Ease(EaseHelper.BaseFunction.Linear, EaseHelper.Direction.In)
                .Build();
        }

        /// <summary>
        /// Contact is ignored while either tile is in a magnetic state, if the other collider has
        /// no BrokenHeart, if the types match, or if either piece is already matched. If both
        /// pieces get the trigger, the first call marks both matched, so the second call returns
        /// without doing anything.
        /// </summary>
        private void TriggerEntered(Collider2D other)
        {
            if (this.Tile.IsInMagnetic)
                return;
            var otherHeart = other.GetComponent<BrokenHeart>();
            if (otherHeart != null
                && this.PieceType != otherHeart.PieceType
                && !this.IsMatched && !otherHeart.IsMatched && !otherHeart.Tile.IsInMagnetic)
            {
                // The partner tile is fetched from the other heart's components rather than from
                // its Tile property.
                this.joinedTile = otherHeart.GetComponent<Tile>();
                // Tiles are disabled before lifting so neither reacts while the join runs.
                DisableTiles();
                LiftUpTiles();
                // Computed after lifting, so both z values equal JoiningZPosition. Meshes at (0,0)
                // and (2,0) give a center of (1,0,JoiningZPosition).
                Vector3 centerPoint = (this.joinedTile.MeshObj.WorldPosition + this.Tile.MeshObj.WorldPosition) / 2f;
                otherHeart.StartJoining(centerPoint);
                this.StartJoining(centerPoint);

                // Only this piece subscribes, so the flyer and the discard each happen once per
                // pair.
                this.Animator.EventHandlers += HandleTileEvent;
            }
        }

        private void LiftUpTiles()
        {
            this.joinedTile.MeshObj.WorldPosition = this.joinedTile.MeshObj.WorldPosition.WithZ(this.JoiningZPosition);
            this.Tile.MeshObj.WorldPosition = this.Tile.MeshObj.WorldPosition.WithZ(this.JoiningZPosition);
        }

        /// <summary>
        /// On "join", spawns the flyer. On "clipEnd", unsubscribes first so later events do
        /// nothing, then discards both tiles.
        /// </summary>
        private void HandleTileEvent(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                this.Animator.EventHandlers -= HandleTileEvent;
                DiscardBrokenHearts();
            }
            else if (e.Name == "join")
            {
                this.CreateFlyer();
            }
        }

        /// <summary>
        /// Does on "clipEnd" what the two tile events do together: flyer first, then discard.
        /// </summary>
        private void HandleVFXEvent(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                CreateFlyer();
                DiscardBrokenHearts();
            }
        }

        /// <summary>
        /// Spawns a template object under the world root at this mesh's position and starts its
        /// Attachment flyer with delay 0. The Attachment's tag needs an item table entry. With
        /// delay 0, Attachment.CreateFlyer hands off the flyer before returning, so destroying the
        /// spawned object right after does not cancel it.
        /// </summary>
        private void CreateFlyer()
        {
            var flyObj = this.World.Root.AddGameObjectFromFile(this.FlyerObjectTemplateName, null, this.Tile.MeshObj.WorldPosition);
            var attachment = flyObj.GetComponent<Attachment>();
            attachment.CreateFlyer(false, 0, CreateOptions.PositionPivot);
            flyObj.Destroy();
        }

        /// <summary>
        /// Both tiles leave through Level.SilentDiscardTile, this one first.
        /// </summary>
        private void DiscardBrokenHearts()
        {
            var manager = this.World.GetGlobalComponent<Level>();
            manager.SilentDiscardTile(this.Tile);
            manager.SilentDiscardTile(this.joinedTile);
        }

        private void DisableTiles()
        {
            // Chained assignment: all six flags on both tiles end up false.
            this.Tile.IsSensitive = this.joinedTile.IsSensitive= this.Tile.Explodable = this.joinedTile.Explodable = this.Tile.Enabled = this.joinedTile.Enabled = false;
        }

        /// <summary>
        /// Token 15 (IsExecuting) is computed and has no setter, so it is ignored. Other tokens
        /// follow eqt, and a nonzero level forwards to the base class with level - 1.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
            switch (token)
            {
                case 15:
                    break;
                case 1:
                    this.onExecutingChanged = (System.EventHandler)value;
                    break;
                case 2:
                    this.joinedTile = (Game.Scripts.Tile)value;
                    break;
                case 3:
                    this.Tile = (Game.Scripts.Tile)value;
                    break;
                case 4:
                    this.Animator = (Ixtarex.Engine.EmbeddedAnimatorComponent)value;
                    break;
                case 5:
                    this.Collider = (Ixtarex.Engine.Collider2D)value;
                    break;
                case 6:
                    this.ConnectedVFXTemplateName = (string)value;
                    break;
                case 7:
                    this.FlyerObjectTemplateName = (string)value;
                    break;
                case 8:
                    this.FlyerObjectTag = (string)value;
                    break;
                case 9:
                    this.JoinAnimationClipName = (string)value;
                    break;
                case 10:
                    this.IsMatched = (bool)value;
                    break;
                case 11:
                    this.DisableRigidBodies = (bool)value;
                    break;
                case 12:
                    this.MergingTimeInSeconds = (float)value;
                    break;
                case 13:
                    this.JoiningZPosition = (float)value;
                    break;
                case 14:
                    this.PieceType = (Game.Scripts.BrokenHeartMechanic.BrokenHeart.HeartPiece)value;
                    break;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Token 15 evaluates IsExecuting at call time. Unknown tokens throw FastAccessException.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            if (level != 0) { result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1); return result; }
            switch (token)
            {
                case 1:
                    result = (object)this.onExecutingChanged;
                    return result;
                case 2:
                    result = (object)this.joinedTile;
                    return result;
                case 3:
                    result = (object)this.Tile;
                    return result;
                case 4:
                    result = (object)this.Animator;
                    return result;
                case 5:
                    result = (object)this.Collider;
                    return result;
                case 6:
                    result = (object)this.ConnectedVFXTemplateName;
                    return result;
                case 7:
                    result = (object)this.FlyerObjectTemplateName;
                    return result;
                case 8:
                    result = (object)this.FlyerObjectTag;
                    return result;
                case 9:
                    result = (object)this.JoinAnimationClipName;
                    return result;
                case 10:
                    result = (object)this.IsMatched;
                    return result;
                case 11:
                    result = (object)this.DisableRigidBodies;
                    return result;
                case 12:
                    result = (object)this.MergingTimeInSeconds;
                    return result;
                case 13:
                    result = (object)this.JoiningZPosition;
                    return result;
                case 14:
                    result = (object)this.PieceType;
                    return result;
                case 15:
                    result = (object)this.IsExecuting;
                    return result;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Built once under a lock. A hit returns the token with level &lt;&lt; 24 ORed in. A miss
        /// goes to Component's lookup with level + 1, so "Tile" at level 0 gives 3.
        /// </summary>
        protected static int eqt(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            lock (typeof(Game.Scripts.BrokenHeartMechanic.BrokenHeart))
                if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(15)
                {
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "onExecutingChanged")] = 1,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "joinedTile")] = 2,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "Tile")] = 3,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "Animator")] = 4,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "Collider")] = 5,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "ConnectedVFXTemplateName")] = 6,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "FlyerObjectTemplateName")] = 7,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "FlyerObjectTag")] = 8,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "JoinAnimationClipName")] = 9,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "IsMatched")] = 10,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "DisableRigidBodies")] = 11,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "MergingTimeInSeconds")] = 12,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "JoiningZPosition")] = 13,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "PieceType")] = 14,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BrokenHeartMechanic.BrokenHeart", "IsExecuting")] = 15
                };
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = Ixtarex.Engine.Component.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }

        /// <summary>
        /// Static, shared by all instances, and filled on the first eqt call.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
    }
}
