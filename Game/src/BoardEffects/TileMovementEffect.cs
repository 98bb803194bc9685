/*
 * Moves tile meshes each frame by adding two kinds of displacement: oscillating offsets from
 * BoardWaveEffector waves and outward pushes from explosion ForceEffectors shaped by EffectCurve.
 * Callers register waves directly, or as permanent or magnetic ones, and register explosions from
 * a collected powerup cluster or from a world position. Each explosion effector stores a start
 * delay for every tile in range, and that delay grows with distance. On every OnUpdate both kinds
 * are summed and clamped per tile, finished effectors and destroyed tiles are dropped, and the
 * result is added to each tile's resting world position and to its attachments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Scripts;
using Game.Scripts.BoardElements;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.BoardEffects
{
    public class TileMovementEffect : Component
    {
        /// <summary>
        /// Its last key's X sets the length of one explosion pulse and its largest Y sets the force
        /// cap. Both are read once in OnCreate, so later edits to the curve do not update them.
        /// </summary>
        public Curve EffectCurve { get; set; } = new Curve();

        [Description("The exlposion will have no effect after this distance. " +
                     "At zero, the effect will be the same at any distance. The distance is measured in tiles.")]
        public float FalloffDistance { get; set; } = 4;

        [Description("Delay the effect based on the distance from the explosion. The distance is measured in tiles.")]
        public float DistanceDelay { get; set; } = 0.07f;

        [Description("Multiply the explosion force of tiles, which are collected by a rocket.")]
        public float RocketClusterForceMultiplier { get; set; } = 0.3f;

        [Description("Multiply the explosion force in case of bombs.")]
        public float BombForceMultiplier { get; set; } = 2;

        /// <summary>
        /// Waves listed here are also held in waveEffectors. The list only shields them from
        /// StopAllMotions when includePermanent is false; it does not keep them from being dropped
        /// once they report IsOver.
        /// </summary>
        public List<BoardWaveEffector> PermanentWaves { get; private set; } = new List<BoardWaveEffector>();

        /// <summary>
        /// Treated like PermanentWaves: StopAllMotions skips these unless includePermanent is true.
        /// </summary>
        public List<BoardWaveEffector> MagneticWave { get; set; } = new List<BoardWaveEffector>();


        private Level level;

        private FreeBlastTapLogic freeBlastTapLogic;
        private TapHint tapHint;

        /// <summary>
        /// Explosion effectors that have at least one affected tile. UpdateExplosionForces drops
        /// each one once its EffectLengthInSec has passed since it became active.
        /// </summary>
        private List<ForceEffector> effectors = new List<ForceEffector>();
        /// <summary>
        /// Every wave that is still running, including permanent and magnetic ones.
        /// UpdateWaveEffects removes each wave as soon as it reports IsOver.
        /// </summary>
        private List<BoardWaveEffector> waveEffectors = new List<BoardWaveEffector>();

        /// <summary>
        /// Curve duration in seconds, used both to clamp the curve sample time and to extend every
        /// effector's lifetime beyond its largest tile delay.
        /// </summary>
        private float effectLength;
        /// <summary>
        /// The peak Y of EffectCurve. Multiplied by an effector's ForceMultiplier, it caps the
        /// length of the summed force on a tile.
        /// </summary>
        private float maximumForce;

        /// <summary>
        /// Scalar wave offsets are multiplied by this fixed axis: Up rotated by a 23 degree pitch.
        /// </summary>
        private readonly Vector3 waveOffsetDirection = Quaternion.FromYawPitchRoll(
                Angle.Zero, Angle.FromDegrees(23), Angle.Zero) *
                                                       Vector3.Up;

        /// <summary>
        /// Assigned in OnStart rather than OnCreate. OnUpdate reads its PowerupExplosionEffectBlend
        /// each frame.
        /// </summary>
        private BoardEffectManager boardEffectManager;

        protected override void OnCreate()
        {
            level = World.GetGlobalComponent<Level>();
            freeBlastTapLogic = World.GetGlobalComponent<FreeBlastTapLogic>();
            tapHint = World.GetGlobalComponent<TapHint>();

            // Last and Max throw on an empty sequence, so the curve must have at least one key
            // before creation.
            effectLength = EffectCurve.Last().Value.X;
            maximumForce = EffectCurve.Max(curveKey => curveKey.Value.Y);
        }

        public override void OnStart()
        {
            boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();
        }


        public void StopMotion(BoardWaveEffector waveEffector, Time resetTime)
        {
            waveEffector.Reset(resetTime);
        }

        /// <summary>
        /// Without includePermanent, set difference removes permanent and magnetic waves from the
        /// set that gets reset. Reset waves stay in waveEffectors until they report IsOver.
        /// </summary>
        public void StopAllMotions(Time resetTime, bool includePermanent = false)
        {
            if (includePermanent)
            {
                waveEffectors.ForEach(waveEffector => waveEffector.Reset(resetTime));
            }
            else
            {
                waveEffectors.Except(PermanentWaves).Except(MagneticWave).ForEach(waveEffector => waveEffector.Reset(resetTime));
            }
        }

        /// <summary>
        /// Tiles are only added while the wave is still tracked here and not over. An empty list,
        /// or a wave that has already been removed, is silently ignored.
        /// </summary>
        public void AddTilesToWave(BoardWaveEffector wave, List<Tile> tilesToAdd, bool calculateDistanceDelay)
        {
            if (!tilesToAdd.Any())
            {
                return;
            }

            if (waveEffectors.Contains(wave) && !wave.IsOver(World.TotalTime))
            {
                tilesToAdd.ForEach(tile => wave.AddTile(tile, World.TotalTime, calculateDistanceDelay));
            }
        }

        public void AddTileToWave(BoardWaveEffector wave, Tile tileToAdd, bool calculateDistanceDelay)
        {
            if (waveEffectors.Contains(wave) && !wave.IsOver(World.TotalTime))
            {
                wave.AddTile(tileToAdd, World.TotalTime, calculateDistanceDelay);
            }
        }

        /// <summary>
        /// The given tiles go into a new wave built by GetCopyWithTiles. That wave is tracked like
        /// any other and immediately reset at the current time through StopMotion.
        /// </summary>
        public void RemoveTilesFromWave(BoardWaveEffector wave, List<Tile> tilesToRemove)
        {
            if (!tilesToRemove.Any())
            {
                return;
            }

            if (waveEffectors.Contains(wave) && !wave.IsOver(World.TotalTime))
            {
                // The copy is added to waveEffectors before it is reset, so UpdateWaveEffects
                // keeps evaluating it until it reports IsOver.
                var newWave = wave.GetCopyWithTiles(tilesToRemove);

                waveEffectors.Add(newWave);
                StopMotion(newWave, World.TotalTime);
            }
        }

        public void AddPermanentWave(Vector3 originPosition, List<Tile> tiles, float frequency, float amplutide, float distanceDelay)
        {
            // The wave is created with no ramp up, no ramp down and no falloff, starts now, and is
            // stored both here and in waveEffectors.
            PermanentWaves
                .Add(AddWaveEffector(originPosition, tiles, BoardWaveEffector.MovementTypes.Normal,
                    false, frequency, amplutide, distanceDelay, 0, 0, 0, World.TotalTime));
        }

        public void AddMagneticWave(Vector3 originPosition, List<Tile> tiles, float frequency, float amplutide, float distanceDelay)
        {
            MagneticWave
                .Add(AddWaveEffector(originPosition, tiles, BoardWaveEffector.MovementTypes.Normal,
                    false, frequency, amplutide, distanceDelay, 0, 0, 0, World.TotalTime));
        }

        public BoardWaveEffector AddWaveEffector(
            Vector3 originPosition, List<Tile> tiles, BoardWaveEffector.MovementTypes movementType,
            bool stayAtMax, float frequency, float amplutide, float distanceDelay,
            float rampUpTime, float rampDownTime, float falloffDistance,
            Time startAt)
        {
            // A tile with any non-movable attachment is left out of the wave entirely. Except also
            // removes duplicate tiles, so each tile appears in the wave at most once.
            var certainTiles = tiles.Where(t => t.Attachments.Any(a => !a.Movable));
            var nomadTiles = tiles.Except(certainTiles).ToList();

            var waveEffector = new BoardWaveEffector(originPosition, nomadTiles, frequency, amplutide,
                startAt, stayAtMax, movementType,
                distanceDelay, 0, rampUpTime,
                rampDownTime, falloffDistance);

            waveEffectors.Add(waveEffector);
            return waveEffector;
        }

        /// <summary>
        /// Only clusters whose first tile is a powerup produce explosions. A null FirstTile counts
        /// as not a powerup.
        /// </summary>
        public void AddExplosionEffector(Cluster collectedCluster, bool activateOnTileCollection)
        {
            if (!(collectedCluster.FirstTile?.IsPowerup ?? false))
            {
                return;
            }

            if (collectedCluster.FirstTile.Tag == "PowerupRocket")
            {
                // A rocket gives every eligible cluster tile its own explosion, each using that
                // tile's own collection delay.
                foreach (var clusterElement in collectedCluster)
                {
                    // Tiles that are already being collected are skipped.
                    if (clusterElement.Tile.IsBeingCollected)
                    {
                        continue;
                    }

                    // Other powerups in the rocket's cluster are skipped, so only the rocket
                    // itself and plain tiles push.
                    if (clusterElement.Tile != collectedCluster.FirstTile && clusterElement.Tile.IsPowerup)
                    {
                        continue;
                    }

                    float? forceMultiplier = null;

                    // The rocket tile keeps the default multiplier of 1. Every other tile pushes
                    // at RocketClusterForceMultiplier, which is 0.3 by default.
                    if (clusterElement.Tile != collectedCluster.FirstTile)
                    {
                        forceMultiplier = RocketClusterForceMultiplier;
                    }

                    var effector = CreateEffector(clusterElement.Tile, clusterElement.CollectionDelay, activateOnTileCollection);
                    AddExplosionEffector(effector, forceMultiplier);
                }
            }
            else
            {
                float? forceMultiplier = null;

                // Any other powerup gives a single explosion at the first tile. It is doubled by
                // default when that tile has an Explosive component.
                if (collectedCluster.FirstTile.GetComponent<Explosive>() != null)
                {
                    forceMultiplier = BombForceMultiplier;
                }

                var effector = CreateEffector(
                    collectedCluster.FirstTile, collectedCluster.FirstTileCollectionDelay, activateOnTileCollection);

                AddExplosionEffector(effector, forceMultiplier);
            }
        }

        public void AddExplosionEffector(Vector3 worldPosition, Time delay, float? forceMultiplier)
        {
            var effector = CreateEffector(worldPosition, delay);
            AddExplosionEffector(effector, forceMultiplier);
        }

        /// <summary>
        /// A null multiplier leaves the effector's default of 1. An effector with no tiles in range
        /// is discarded instead of being tracked.
        /// </summary>
        private void AddExplosionEffector(ForceEffector effector, float? forceMultiplier)
        {
            if (forceMultiplier.HasValue)
            {
                effector.ForceMultiplier = forceMultiplier.Value;
            }

            if (effector.AffectedTilesAndDelays.Any())
            {
                effectors.Add(effector);
            }
        }

        private ForceEffector CreateEffector(Tile collectedTile, Time additionalDelay, bool activateOnTileCollection)
        {
            // With activateOnTileCollection, additionalDelay is ignored and the effector waits for
            // the tile's OnBeingCollected event to set its start time.
            var effector = activateOnTileCollection
                ? new ForceEffector(collectedTile)
                : new ForceEffector(collectedTile, additionalDelay);

            // The exploding tile itself is excluded, as are tiles without a mesh and tiles outside
            // FalloffDistance.
            var affectedTiles = level.AvailableBalls
                .Where(tileOnStage => tileOnStage != collectedTile && tileOnStage.MeshObj != null && IsInEffectDistance(tileOnStage, effector))
                .ToList();

            var maximumDelay = 0f;

            foreach (var affectedTile in affectedTiles)
            {
                var delay = CalculateEffectorDelay(affectedTile, effector);
                maximumDelay = GameMath.Max(maximumDelay, delay);

                effector.AffectedTilesAndDelays.Add(affectedTile, delay);
            }

            // Example: a tile 22.5 units away (3 tiles) gets a delay of (3 - 1) * 0.07 = 0.14 s.
            // If that is the largest delay and the curve ends at 0.5 s, the effector lives for
            // 0.64 s after ActiveFrom.
            effector.EffectLengthInSec = maximumDelay + effectLength;

            return effector;
        }

        /// <summary>
        /// Same as the tile overload, except that no tile is excluded as the source, so a tile at
        /// this exact position is included and gets a zero push direction.
        /// </summary>
        private ForceEffector CreateEffector(Vector3 worldPosition, Time additionalDelay)
        {
            var effector = new ForceEffector(worldPosition, additionalDelay);

            var affectedTiles = level.AvailableBalls
                .Where(tileOnStage => tileOnStage.MeshObj != null && IsInEffectDistance(tileOnStage, effector))
                .ToList();

            var maximumDelay = 0f;

            foreach (var affectedTile in affectedTiles)
            {
                var delay = CalculateEffectorDelay(affectedTile, effector);
                maximumDelay = GameMath.Max(maximumDelay, delay);

                effector.AffectedTilesAndDelays.Add(affectedTile, delay);
            }

            effector.EffectLengthInSec = maximumDelay + effectLength;

            return effector;
        }

        public override void OnUpdate()
        {
            // Both dictionaries are freshly built each frame, so writing the explosion sum into
            // waveOffsets mutates nothing that is stored.
            var waveOffsets = UpdateWaveEffects(World.TotalTime);
            var explosionForces = UpdateExplosionForces(World.TotalTime);

            foreach (var tileForce in explosionForces)
            {
                if (waveOffsets.ContainsKey(tileForce.Key))
                {
                    // Only the explosion part is scaled by the blend. Wave offsets are applied at
                    // full strength.
                    waveOffsets[tileForce.Key] += tileForce.Value * boardEffectManager.PowerupExplosionEffectBlend;
                }
                else
                {
                    waveOffsets.Add(tileForce.Key, tileForce.Value * boardEffectManager.PowerupExplosionEffectBlend);
                }
            }

            // Only tiles that have an entry this frame are moved. A tile that no longer gets any
            // contribution keeps the last position written to it.
            foreach (var tileOffsetPair in waveOffsets)
            {
                var tile = tileOffsetPair.Key;

                if (tileOffsetPair.Key.MeshObj != null)
                {
                    // The tile mesh rests at the object's local Z of OriginZPosition, while
                    // attachments below rest at the object origin. The same offset is added to
                    // both.
                    tile.MeshObj.WorldPosition =
                        tile.GameObject.ObjectToWorld(new Vector3(0, 0, tile.OriginZPosition)) + tileOffsetPair.Value;
                }

                if (tile.Attachments != null)
                {
                    foreach (var attachment in tile.Attachments)
                    {
                        if (!attachment.MeshObj.IsNullOrDisposed())
                        {
                            attachment.MeshObj.WorldPosition = tile.GameObject.ObjectToWorld(Vector3.Zero) + tileOffsetPair.Value;
                        }
                    }
                }
            }
        }

        public Dictionary<Tile, Vector3> UpdateWaveEffects(Time totalTime)
        {
            if (!waveEffectors.Any())
            {
                return new Dictionary<Tile, Vector3>();
            }

            var tilesWithOffset = new Dictionary<Tile, float>();
            // The cap is twice the largest amplitude among all current waves, so it changes as
            // waves come and go.
            var maximumOffset = waveEffectors.Max(effector => effector.Amplitude) * 2;

            foreach (var effector in waveEffectors)
            {
                // Destroyed tiles are pruned from each wave before sampling, so they are never
                // moved again.
                effector.AffectedTiles.RemoveAll(tile => tile.Destroyed);

                foreach (var tile in effector.AffectedTiles)
                {
                    var offset = effector.GetCurrentOffsetValue(tile, totalTime);

                    if (tilesWithOffset.ContainsKey(tile))
                    {
                        tilesWithOffset[tile] += offset;
                    }
                    else
                    {
                        tilesWithOffset.Add(tile, offset);
                    }

                    // The clamp is applied after each addition, so the result depends on the order
                    // of the waves. With a cap of 2, offsets +1.5, +1.5 and -1 end at 1, whereas
                    // an unclamped sum would give 2.
                    if (tilesWithOffset[tile] > maximumOffset)
                    {
                        tilesWithOffset[tile] = maximumOffset;
                    }
                    else if (tilesWithOffset[tile] < -maximumOffset)
                    {
                        tilesWithOffset[tile] = -maximumOffset;
                    }
                }
            }

            // Removal happens after sampling, so a wave still contributes on the frame in which it
            // ends.
            waveEffectors.RemoveAll(effector => effector.IsOver(totalTime));

            var tileOffsetPairs =
                 tilesWithOffset.ToDictionary(valuePair => valuePair.Key,
                                              valuePair => valuePair.Value * waveOffsetDirection);

            return tileOffsetPairs;
        }

        public Dictionary<Tile, Vector3> UpdateExplosionForces(Time totalTime)
        {
            var forcePerTile = new Dictionary<Tile, Vector3>();

            // Effectors still waiting for collection have an ActiveFrom in the future, so their
            // elapsed time is negative and they are never removed here.
            effectors.RemoveAll(effector => (totalTime - effector.ActiveFrom).Seconds >= effector.EffectLengthInSec);

            foreach (var effector in effectors)
            {
                // Effectors whose start lies in the future stay in the list but do not push yet.
                if (effector.ActiveFrom <= totalTime)
                {
                    // The keys are copied with ToList first, because removing keys while
                    // enumerating the dictionary would throw.
                    var destroyedTiles = effector.AffectedTilesAndDelays.Keys.Where(tile => tile.Destroyed).ToList();

                    foreach (var destroyedTile in destroyedTiles)
                    {
                        effector.AffectedTilesAndDelays.Remove(destroyedTile);
                    }

                    foreach (var affectedTile in effector.AffectedTilesAndDelays.Keys)
                    {
                        var force = CalculateForceOnTile(totalTime, affectedTile, effector);

                        if (forcePerTile.ContainsKey(affectedTile))
                        {
                            forcePerTile[affectedTile] += force;
                        }
                        else
                        {
                            forcePerTile.Add(affectedTile, force);
                        }

                        // The cap uses the multiplier of the effector currently being applied. For
                        // example, with a peak of 3 and a multiplier of 2, a summed force of
                        // length 8 is scaled by 6/8 down to length 6.
                        if (forcePerTile[affectedTile].Length > maximumForce * effector.ForceMultiplier)
                        {
                            forcePerTile[affectedTile] /= forcePerTile[affectedTile].Length / (maximumForce * effector.ForceMultiplier);
                        }
                    }
                }
            }

            return forcePerTile;
        }

        #region Calculation functions

        private bool IsInEffectDistance(Tile affectedTile, ForceEffector effector)
        {
            var effectorDistance = Vector3.Distance(effector.EffectorWorldPosition, affectedTile.GameObject.WorldPosition);
            // Dividing by 7.5 turns world units into tiles, the unit that FalloffDistance and
            // DistanceDelay use. With FalloffDistance 4, a tile 30 units away is 4 tiles away and
            // is excluded. With a FalloffDistance of zero or less, this test includes every tile.
            return FalloffDistance <= 0 || effectorDistance / 7.5f < FalloffDistance;
        }

        /// <summary>
        /// Tiles within one tile of the source start with no delay. Beyond that, each further tile
        /// adds DistanceDelay seconds.
        /// </summary>
        private float CalculateEffectorDelay(Tile affectedTile, ForceEffector effector)
        {
            var effectorDistance = Vector3.Distance(effector.EffectorWorldPosition, affectedTile.GameObject.WorldPosition);
            return GameMath.Max(0, (effectorDistance / 7.5f - 1) * DistanceDelay);
        }

        private Vector3 CalculateForceOnTile(Time totalTime, Tile affectedTile, ForceEffector effector)
        {
            // The push is radial with Z set to zero, while the falloff distance below is measured
            // in full 3D. A zero offset skips Normalize, which avoids dividing by zero and leaves
            // that tile with no push.
            var baseForceDirection = new Vector3(new Vector2(affectedTile.GameObject.WorldPosition - effector.EffectorWorldPosition), 0);

            if (baseForceDirection.Length > 0)
            {
                baseForceDirection.Normalize();
            }

            //Apply distance based dropoff
            var effectorDistance = Vector3.Distance(effector.EffectorWorldPosition, affectedTile.GameObject.WorldPosition);
            // Example: with FalloffDistance 4, a tile 15 units away is 2 tiles away, so its factor
            // is 1 - 2/4 = 0.5. At 4 tiles or more the factor clamps to 0.
            var falloffFactor = FalloffDistance <= 0 ? 1 : (1 - GameMath.Clamp01(effectorDistance / 7.5f / FalloffDistance));

            //Calculate key value in curve
            var startingTime = totalTime - effector.ActiveFrom;
            // The time is shifted back by this tile's own delay, so farther tiles run through the
            // curve later. Before a tile's delay has passed, the sample time clamps to the curve
            // start; after the curve ends, it holds at the last key.
            var timeWithDelay = startingTime.Seconds - effector.AffectedTilesAndDelays[affectedTile];
            var keyValue = GameMath.Clamp01(timeWithDelay / effectLength) * effectLength;

            //Apply curve dropoff
            return falloffFactor * effector.ForceMultiplier * baseForceDirection * EffectCurve.Evaluate(keyValue);
        }

        #endregion

        /// <summary>
        /// A single explosion source: a fixed world position, a start time, and the delay for each
        /// tile it pushes.
        /// </summary>
        private class ForceEffector
        {
            public Dictionary<Tile, float> AffectedTilesAndDelays { get; private set; } = new Dictionary<Tile, float>();

            public float ForceMultiplier { get; set; } = 1;

            public Vector3 EffectorWorldPosition { get; private set; }

            public float EffectLengthInSec { get; set; } = 0;

            /// <summary>
            /// While waiting for collection, this reports a time one minute ahead of the current
            /// time, so the effector never counts as started or expired. After collection,
            /// createdAt + delay equals the moment of collection.
            /// </summary>
            public Time ActiveFrom
            {
                get
                {
                    if (activateOnTileCollection && !tileCollected)
                    {
                        return GameApplication.Instance.World.TotalTime + Time.FromMinutes(1);
                    }
                    
                    return createdAt + delay;
                }
            }

            private Tile Tile { get; set; }

            private Time delay;
            private Time createdAt;
            private bool activateOnTileCollection = false;
            private bool tileCollected = false;

            /// <summary>
            /// Chains through the (tile, Time.Zero) and position constructors, so the position is
            /// taken from the tile at creation and is not updated if the tile moves.
            /// </summary>
            public ForceEffector(Tile tile) : this(tile, Time.Zero)
            {
                activateOnTileCollection = true;
                Tile.OnBeingCollected += Tile_OnBeingCollected;
            }

            public ForceEffector(Tile tile, Time delay) : this(tile.GameObject.WorldPosition, delay)
            {
                Tile = tile;
            }

            public ForceEffector(Vector3 worldPosition, Time delay)
            {
                EffectorWorldPosition = worldPosition;
                createdAt = GameApplication.Instance.World.TotalTime;
                this.delay = delay;
            }

            /// <summary>
            /// The handler unsubscribes itself, so it runs at most once. Setting delay to the
            /// elapsed time makes ActiveFrom land on the moment of collection.
            /// </summary>
            private void Tile_OnBeingCollected(Tile obj)
            {
                Tile.OnBeingCollected -= Tile_OnBeingCollected;
                delay = GameApplication.Instance.World.TotalTime - createdAt;
                tileCollected = true;
            }
        }
    }
}
