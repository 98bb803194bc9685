/*
 * Implements a bomb-style powerup whose blast is shaped by one or more trigger colliders. It
 * collects the tiles those colliders touch and drops tiles shadowed behind blocking walls. Only
 * explodable tiles are kept. Playing the explosion raises an event, starts a sound and spawns a
 * randomly chosen VFX. Per-tile delays can follow a projectile curve so farther tiles are hit
 * later.
 */
using Game.Components;
using Game.DataTables;
using Game.Utils.Collider;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = Game.Random;

namespace Game.Scripts.Powerups
{
    [Ixtarex.Engine.Component("Scripts/Powerups/Explosive", false)]
    public class Explosive : Powerup
    {

        /// <summary>
        /// Raised first in PlayExplodeAnimation, before the sound and visuals.
        /// </summary>
        public event Action OnBeforeExploded;


        [FileName("VFX template", "*.tx")]
        public List<string> VfxTemplates { get; set; } = new List<string>();

        public Angle VfxRotationAngle { get; set; } = Angle.Zero;

        public List<Collider2D> ExplosionAreaTriggers { get; set; }

        public string ExplosionSFX { get; set; } = "sfx_bomb_explode";

        public Curve ProjectilePositionCurve { get; set; } = new Curve();

        /// <summary>
        /// Scale passed to Intersects in the manual overlap test for circle and box areas.
        /// </summary>
        public float CollisionCheckScale { get; set; } = 0.6f;

        public bool AllowBlocking { get; set; } = true;

        public bool UseBox2DCollisionCheck { get; set; } = false;

        /// <summary>
        /// Each area is processed on its own: wall shadows computed for one area only remove tiles
        /// from that area's results. Another area can still add them, and the HashSet removes
        /// duplicates across areas.
        /// </summary>
        public override IEnumerable<Tile> GetAffectedTiles()
        {
            var affectedTiles = new HashSet<Tile>();

            foreach (var area in ExplosionAreaTriggers)
            {
                IEnumerable<Tile> investigatedTiles = null;
                Tile self = GetComponent<Tile>();

                // Circle and box areas use either the physics utility or a manual intersection
                // against every available tile. Other collider shapes ask the physics world and
                // keep only non-trigger colliders that belong to a Tile.
                if (area is CircleCollider2D || area is BoxCollider2D) // Use other method of collision detection
                {
                    if (UseBox2DCollisionCheck)
                    {
                        investigatedTiles = Game.Utils.PhysicsUtils.CollidedTiles(area).Where(tile => tile != self);
                    }
                    else
                    {
                        var allTilesExceptThis = World.GetGlobalComponent<Level>().AvailableTiles.Where(tile => tile != self && tile.Collider != null);
                        investigatedTiles = allTilesExceptThis.Where(tile => area.Intersects(tile.Collider, CollisionCheckScale));
                    }
                    
                }
                else
                {
                    var physics = (ICollisionHandler)World.GetPhysics();
                    // The bomb's own tile is excluded in every branch so it never lists itself.
                    investigatedTiles = physics.CollideWithCollider(area).OfType<Collider2D>().Where(x => !x.IsTrigger).Select(x => x.GetComponent<Tile>()).Where(tile => tile != null && tile != self);
                }

                HashSet<Tile> blockedTiles = new HashSet<Tile>();
                if (AllowBlocking)
                {
                    var walls = investigatedTiles.Where(t => t.IsBlockingExplosion);
                    foreach (var wall in walls)
                    {
                        // investigatedTiles is re-enumerated for each wall, so the underlying
                        // overlap query may run several times.
                        var blocked = investigatedTiles.Where(t => IsTileBehindWall(t, wall));
                        blocked.ForEach(t => blockedTiles.Add(t));
                    }
                }

                var affectedTilesInArea = investigatedTiles.Except(blockedTiles);
                // Blocked tiles are removed before the Explodable filter, so a wall still casts a
                // shadow even if it cannot itself explode.
                affectedTilesInArea.Where(t => t.Explodable).ForEach(t => affectedTiles.Add(t));
            }

            return affectedTiles;
        }

        /// <summary>
        /// Treats the wall as a disc whose radius is half its box X extent widened by 2%. A tile is
        /// shadowed when it lies within the angle that disc subtends from the bomb and is farther
        /// than the wall centre. For extent 2 at distance 4, the half-angle is asin(1.02/4), about
        /// 14.8 degrees.
        /// </summary>
        private bool IsTileBehindWall(Tile tile, Tile wall)
        {
            if (tile == wall) return false;
            
            var box = wall.Collider.ToAxisBox();
            float wallSize = box.Extent.X;
            float wallSemiSize = wallSize * 0.5f;
            float wallExtendSize = wallSemiSize * 1.02f;
            var wallToBomb = wall.GameObject.WorldPosition - GameObject.WorldPosition;
            var distanceToWallCenter = wallToBomb.Length;
            var angleToWallCenter = GameMath.Asin(wallExtendSize/ distanceToWallCenter);
            var tileToBomb = tile.GameObject.WorldPosition - GameObject.WorldPosition;

            // If the bomb sits inside the widened radius, the asin argument exceeds 1 and yields
            // NaN, so every direction counts as inside the shadow cone.
            if (float.IsNaN(angleToWallCenter.Degrees) || tileToBomb.AngleBetween(wallToBomb) < angleToWallCenter)
            {
                bool verticalCondition = true;
                // Vertical-only walls block just the tiles beyond them on the Y axis, on the same
                // side as the wall.
                if (wall.IsBlockingOnlyVertical)
                {
                    if (wallToBomb.Y > 0)
                    {
                        verticalCondition = wallToBomb.Y < tileToBomb.Y;
                    }
                    else
                    {
                        verticalCondition = wallToBomb.Y > tileToBomb.Y;
                    }
                }
                if (tileToBomb.Length > distanceToWallCenter && verticalCondition)
                {
                    return true;
                }
            }
            return false;
        }

        public void PlayExplodeAnimation()
        {
            OnBeforeExploded?.Invoke();
            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction(ExplosionSFX);
            OnExplodeAnimation();
        }

        protected virtual void OnExplodeAnimation()
        {
            var gamePerformanceOptionApplier = World.GetGlobalComponent<GamePerformanceOptionApplier>();
            // The global explosion event is skipped at this one VFX quality level, while the VFX
            // itself is still created.
            if (gamePerformanceOptionApplier.VfxQuality != GamePerformanceOptionValues.VfxQuality.VfxQualityLevel2_Level_01)
            {
                World.GetGlobalComponent<Events.EventManager>().OnExplosion?.Invoke();
            }
            string template = Random.Pick(VfxTemplates);
            // A null or empty pick skips the VFX but still leaves the event and sound already
            // fired.
            if (!string.IsNullOrEmpty(template))
            {
                World.GetGlobalComponent<Events.EventManager>().CreateVFX?.Invoke(template, GameObject.WorldPosition, vfxObj =>
                {
                    vfxObj.LocalRotation = Quaternion.FromAngleAxis(VfxRotationAngle, Vector3.Back);
                });
            }
        }


        /// <summary>
        /// With a non-empty curve, the target value is the distance divided by 7.5. The curve is
        /// sampled in 0.1 s steps until it reaches that value or passes the last key's X. For
        /// distance 15 the target is 2; a curve reaching 2 at 0.35 s stops at the 0.4 s step.
        /// </summary>
        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            if (ProjectilePositionCurve != null && ProjectilePositionCurve.Any())
            {
                var time = Vector3.Distance(GameObject.WorldPosition, tile.GameObject.WorldPosition) / 7.5f;
                var max = ProjectilePositionCurve.Last().Value.X;
                float secs = 0;
                while (secs < max)
                {
                    if (ProjectilePositionCurve.Evaluate(secs) >= time) break;
                    secs += 0.1f;
                }
                return InitialDelay + FxActivationDelay + Time.FromSeconds(secs);
            }
            else return base.CalcDelay(tile, affectedTilesCount);
        }
    }
}
