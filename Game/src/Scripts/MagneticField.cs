/*
 * Runs a magnetic field that can be switched on and off. While On, a coroutine gathers the tiles
 * overlapping the trigger circle collider every frame. Each new tile is tied to the field with a
 * spring joint, loses gravity and is pushed toward the centre, and becomes static after
 * FreezeDelay. Turning the field off gives the held tiles back normal dynamic physics with
 * gravity, removes the joints and stops the wave motion. Tiles that are already static or
 * kinematic at start only have IsInMagnetic toggled. MagneticSwitch drives Switch, HandleOff and
 * HandleDestroy.
 */
using Game.BoardEffects;
using Game.Scripts.Conditions;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Game.Utils;
using Game.Utils.Collider;
using Ixtarex.Engine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Scripts
{
    [Component("Scripts/MagneticField")]
    public class MagneticField : Component
    {
        /// <summary>
        /// Dynamic tiles captured while On. Checked so that a tile gets only one joint, and cleared
        /// by HandleOff.
        /// </summary>
        private List<Tile> containedTiles = new List<Tile>();
        /// <summary>
        /// Snapshot taken once in OnStart, so static tiles that enter the area later are not
        /// tracked here.
        /// </summary>
        private List<Tile> staticContainedTiles = new List<Tile>();

        /// <summary>
        /// Spring joints on this field's own GameObject, one added for each new entry in
        /// containedTiles.
        /// </summary>
        private List<SpringJoint2D> joints = new List<SpringJoint2D>();

        /// <summary>
        /// Resolved from the world on every access rather than cached.
        /// </summary>
        private TileMovementEffect tileMovementEffect => World.GetGlobalComponent<TileMovementEffect>();
        private FreeBlastTapLogic freeBlastTapLogic => World.GetGlobalComponent<FreeBlastTapLogic>();

        public bool JointEnableCollision { get; set; } = true;
        public float JointDistance { get; set; } = 0f;
        public float JointDampingRatio { get; set; } = 30f;
        public float JointFrequency { get; set; } = 1f;      
        public EmbeddedAnimatorComponent MagneticFieldAnimator { get; set; }

        public float Frequency { get; set; } = 0.6f;
        public float Amplitude { get; set; } = 0.3f;
        public float MinWave { get; set; } = 0.2f;
        public float MaxWave { get; set; } = 0.8f;

        public float ContinuousForce { get; set; } = 10f;
        /// <summary>
        /// Milliseconds, cast to int for Task.Delay: with 3000, a captured tile turns static about
        /// three seconds after capture.
        /// </summary>
        public float FreezeDelay { get; set; } = 3000;

        private CircleCollider2D magneticEffectCollider;
        public CircleCollider2D MagneticEffectCollider
        {
            get
            {
                if (magneticEffectCollider == null)
                {
                    // Only a non-null result is cached, so a missing trigger collider is looked up
                    // again on the next access. SingleOrDefault throws if there are two trigger
                    // colliders.
                    magneticEffectCollider = GetComponents<CircleCollider2D>().SingleOrDefault(c => c.IsTrigger);
                }

                return magneticEffectCollider;
            }
        }

        public bool On { get; set; } = false;

        private Coroutine magneticCoroutine;

        protected override void OnCreate()
        {
            MagneticFieldAnimator = GameObject.GetChildByName("Mesh").GetComponent<EmbeddedAnimatorComponent>();
            MagneticFieldAnimator.Loop = true;
            GameObject.LocalPosition = GameObject.LocalPosition.WithBack(7f);
        }

        public override void OnStart()
        {
            staticContainedTiles = World.EnumerateActiveComponents<Tile>().Where(x => (x.RigidBody.BodyType == RigidBodyType2D.Static || x.RigidBody.BodyType == RigidBodyType2D.Kinematic) && MagneticEffectCollider.Intersects(x.Collider, 1f)).ToList();
            MagneticFieldAnimator.EventHandlers += MagneticSwitch_EventHandlers;
            // Applies the starting On value (false by default), so a field that starts off runs
            // HandleOff and plays to_off_trans.
            HandleSwitch();
        }

        public override void OnStop()
        {
            MagneticFieldAnimator.EventHandlers -= MagneticSwitch_EventHandlers;
        }

        public void Switch()
        {
            On = !On;
            HandleSwitch();
        }

        public void HandleDestroy()
        {
            if (On)
            {
                HandleOff();
            }
            
            GameObject.Destroy();
        }

        private void SwitchStaticContainedTiles(bool enabled)
        {
            // Drops destroyed tiles first so the loop does not touch disposed objects.
            staticContainedTiles.RemoveAll(t => t == null || t.GameObject.IsDisposed());
            staticContainedTiles.ForEach(t =>
            {
                t.IsInMagnetic = enabled;

                var openCloseItem = t.GetComponent<OpenCloseItem>();

                // A tile held inside an OpenCloseItem gets the same flag as its holder.
                if (openCloseItem?.ContainedTile is Tile container)
                {
                    container.IsInMagnetic = t.IsInMagnetic;
                }
            });
        }

        private IEnumerator OnAction()
        {
            // The transition clip plays once, and the clip-end handler then swaps in the looping
            // "on" clip.
            MagneticFieldAnimator.CurrentClipName = "to_on_trans";

            // Exits by itself once On is false; HandleSwitch also removes the coroutine component.
            while (On)
            {
                CollectAffectedTiles();
                PullTilesTowardsCenter();

                yield return null;
            }
        }

        private void MagneticSwitch_EventHandlers(object sender, AnimatorEventArgs e)
        {
            // Only the end of one of the two transition clips moves the animator on, to the
            // matching steady clip, which loops.
            if (e.Name == "clipEnd")
            {
                if (MagneticFieldAnimator.CurrentClipName == "to_on_trans")
                {
                    MagneticFieldAnimator.CurrentClipName = "on";
                    MagneticFieldAnimator.Loop = true;
                }
                else if (MagneticFieldAnimator.CurrentClipName == "to_off_trans")
                {
                    MagneticFieldAnimator.CurrentClipName = "off";
                    MagneticFieldAnimator.Loop = true;
                }
            }
        }

        private void HandleSwitch()
        {
            // Removes the previous coroutine so a new OnAction loop does not run alongside an old
            // one.
            if (magneticCoroutine != null)
            {
                GameObject.RemoveComponent(magneticCoroutine);
            }

            SwitchStaticContainedTiles(On);
            // Transition clips play without looping; the clip-end handler turns looping back on.
            MagneticFieldAnimator.Loop = false;

            if (On)
            {
                magneticCoroutine = GameObject.AddComponent<Coroutine>(OnAction());
            }
            else
            {
                HandleOff();
            }
        }

        public void HandleOff()
        {
            // Can be called from outside, for example by MagneticSwitch.DestroyFields, so it does
            // nothing once this object is disposed.
            if (GameObject.IsDisposed())
                return;

            MagneticFieldAnimator.CurrentClipName = "to_off_trans";

            // Released tiles go back to normal physics: a dynamic body with gravity scale 1.
            containedTiles.ForEach(t =>
            {
                if (!t.GameObject.IsDisposed())
                {
                    t.IsInMagnetic = false;
                    t.RigidBody.BodyType = RigidBodyType2D.Dynamic;
                    t.RigidBody.GravityScale = 1f;
                }
            });

            // Clearing containedTiles along with the joints means a tile captured again later gets
            // a fresh joint.
            joints.ForEach(j => GameObject.RemoveComponent(j));
            joints.Clear();
            containedTiles.Clear();

            // Stops and clears every entry in the shared MagneticWave collection, not only the
            // waves this field started.
            tileMovementEffect?.MagneticWave.ForEach(x => { tileMovementEffect.StopMotion(x, World.DeltaTime); });
            tileMovementEffect?.MagneticWave.Clear();
        }

        private void PullTilesTowardsCenter()
        {
            containedTiles.ForEach(t =>
            {
                if (!t.GameObject.IsDisposed())
                {
                    // Direction from the tile to the field's centre in the XY plane. It is
                    // normalised so that the strength depends only on ContinuousForce.
                    var direction = (GameObject.WorldPosition - t.GameObject.WorldPosition).Sizzle.XY;
                    direction.Normalize();

                    // Scaled by frame time: ContinuousForce 10 over a 0.016 s frame adds a force
                    // of 0.16 toward the centre.
                    t.RigidBody.AddForce(direction * ContinuousForce * World.DeltaTime.Seconds, ForceMode2D.Force);
                }
            });
        }

        private void CollectAffectedTiles()
        {
            // Tiles carrying a HammerBlast are never captured.
            var collidedTiles = PhysicsUtils.CollidedTiles(MagneticEffectCollider).Where(t => t.GetComponent<HammerBlast>() == null).ToList();

            for (int i = 0; i < collidedTiles.Count; i++)
            {
                var tile = collidedTiles[i];
                // Set every frame for every overlapping tile, including tiles already held.
                tile.IsInMagnetic = true;

                // Only a tile's first capture adds a joint, drops its gravity and schedules the
                // freeze.
                if (!containedTiles.Contains(tile))
                {                    
                    joints.Add(SetupSpringJoint(tile.GetComponent<RigidBody2D>()));
                    tile.RigidBody.GravityScale = 0;

                    containedTiles.Add(tile);
                    var powerup = tile.GetComponent<Powerup>();
                    // A pending timed tap is taken off the timed-tap list and then fired at once.
                    if (powerup?.IsTimedTapSet ?? false)
                    {
                        freeBlastTapLogic.RemoveTileFromTimedTaps(tile);
                        powerup.TimedTapTriggered();
                    }

                    HandleDelayedTileFreeze(tile);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: CollectAffectedTiles does not wait for the delay.
        /// </summary>
        private async void HandleDelayedTileFreeze(Tile tile)
        {
            if (!tile.GameObject.IsDisposed() && On)
            {
                List<Tile> oneTile = new List<Tile>();
                oneTile.Add(tile);

                // Wave for this single tile, with a random wave value between MinWave and MaxWave
                // (0.2 to 0.8 by default).
                tileMovementEffect.AddMagneticWave(GameObject.WorldPosition, oneTile, Frequency, Amplitude, Random.Range(MinWave, MaxWave, RandomType.Default));
            }

            await Task.Delay((int)FreezeDelay);

            // Rechecked after the delay, because in the meantime the tile may have been destroyed,
            // the field switched off, or the tile released by HandleOff.
            if (tile != null && !tile.GameObject.IsDisposed() && On && containedTiles.Contains(tile))
            {
                tile.RigidBody.BodyType = RigidBodyType2D.Static;
            }
        }

        public SpringJoint2D SetupSpringJoint(RigidBody2D target)
        {
            // Joint on the field's object linked to the target body, using the Joint* property
            // values current at capture time.
            var joint = GameObject.AddComponent<SpringJoint2D>();
            joint.EnableCollision = JointEnableCollision;
            joint.Distance = JointDistance;
            joint.DampingRatio = JointDampingRatio;
            joint.Frequency = JointFrequency;
            joint.ConnectedBody = target;

            return joint;
        }
    }
}
