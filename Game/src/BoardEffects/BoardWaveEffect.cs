/*
 * Moves board tiles with a sine wave that spreads out from an origin. Each tile's wave starts
 * after a delay proportional to its distance, can be weakened by distance falloff and ramped in or
 * out, and may be kept to one side of its rest position. GetCurrentOffsetValue is polled per tile
 * and time and caches its result in currentValues. Reset uses those cached tiles to schedule a
 * stop time for each, and IsOver turns true once the latest of these has passed. BoardWaveEffect
 * holds the wave settings as plain properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Game.Scripts;

namespace Game.BoardEffects
{
    public class BoardWaveEffector
    {
        /// <summary>
        /// Normal swings around 0. UpOnly and DownOnly shift the sine by one amplitude and a
        /// quarter phase, so the offset starts at 0 when phaseOffset is 0 and then stays at or
        /// above 0, or at or below 0.
        /// </summary>
        public enum MovementTypes
        {
            Normal, UpOnly, DownOnly
        }

        public List<Tile> AffectedTiles { get; private set; }

        private Vector3 originPosition;
        public float Amplitude { get; private set; }
        /// <summary>
        /// Per-tile start delay in seconds after the wave start, set by CalculateDistanceDelay.
        /// </summary>
        private Dictionary<Tile, float> tilesWithTimeOffset = null;
        private float frequency;
        private float phaseOffset;
        private float rampUpTime;
        private float rampDownTime;
        private bool shouldStop = false;
        private bool stayAtMax;
        private float distanceDelay = 0f;
        /// <summary>
        /// Non-positive values switch distance falloff off.
        /// </summary>
        private float falloffDistance = -1f;
        private MovementTypes movementType;
        private float movementCorrectionOffset;
        private float movementCorrectionPhaseOffset;
        private Time waveStartTime;
        private float maxDistanceDelay;
        /// <summary>
        /// Per-tile times after which the tile returns 0; only Reset fills them.
        /// </summary>
        Dictionary<Tile, Time> stopTimes = new Dictionary<Tile, Time>();
        private Time completeStopAt;
        /// <summary>
        /// Last value returned for each tile; Reset schedules stops only for the tiles listed here.
        /// </summary>
        private Dictionary<Tile, float> currentValues;

        public BoardWaveEffector(Vector3 originPosition, List<Tile> tiles, float frequency, float amplitude, Time startAt, bool stayAtMax = false, MovementTypes movementType = MovementTypes.Normal, 
            float distanceDelay = 0f,
            float phaseOffset = 0f, float rampUpTime = 0f, float rampDownTime = 0f, float falloffDistance = -1f)
        {
            this.falloffDistance = falloffDistance;
            this.distanceDelay = distanceDelay;
            this.originPosition = originPosition;
            this.frequency = frequency;
            this.Amplitude = amplitude;
            this.phaseOffset = phaseOffset;
            this.movementType = movementType;
            this.waveStartTime = startAt;
            // stayAtMax is kept only for UpOnly and DownOnly, so a Normal wave always oscillates.
            this.stayAtMax = movementType != MovementTypes.Normal ? stayAtMax : false;
            this.rampDownTime = rampDownTime;
            this.rampUpTime = rampUpTime;
            AffectedTiles = tiles;
            tilesWithTimeOffset = new Dictionary<Tile, float>();
            currentValues = new Dictionary<Tile, float>();
            maxDistanceDelay = 0f;
            foreach (var tile in tiles)
            {
                var offset = CalculateDistanceDelay(tile, originPosition, distanceDelay);
                // maxDistanceDelay tracks the largest tile delay.
                maxDistanceDelay = Ixtarex.Engine.GameMath.Max(offset, maxDistanceDelay);
                tilesWithTimeOffset.Add(tile, offset);
                currentValues.Add(tile, 0);
            }

            if (movementType == MovementTypes.UpOnly)
            {
                // Phase 0.75 puts the sine at -1, so with the +amplitude shift the tile starts at
                // 0 and rises to twice the amplitude.
                movementCorrectionPhaseOffset = 0.75f;
                movementCorrectionOffset = 1f * amplitude;
            }
            else if (movementType == MovementTypes.DownOnly)
            {
                // Phase 0.25 puts the sine at +1, so with the -amplitude shift the tile starts at
                // 0 and sinks to minus twice the amplitude.
                movementCorrectionPhaseOffset = 0.25f;
                movementCorrectionOffset = -1f * amplitude;
            }
            else
            {
                movementCorrectionOffset = 0;
                movementCorrectionPhaseOffset = 0;
            }
        }

        public BoardWaveEffector GetCopyWithTiles(List<Tile> includedTiles)
        {
            // The copy keeps the start time and shape but passes a distance delay of 0, so every
            // copied tile starts at the same moment. Only tiles present in both lists are kept.
            return new BoardWaveEffector(originPosition, AffectedTiles.Intersect(includedTiles).ToList(), frequency, Amplitude, waveStartTime, stayAtMax, movementType, 0f, phaseOffset, rampUpTime, rampDownTime, falloffDistance);
        }

        public bool IsOver(Time currentTime)
        {
            // Before Reset the wave never reports itself over.
            if (shouldStop)
            {
                if (completeStopAt < currentTime)
                {
                    //the wave should stop now
                    return true;
                }
            }
            return false;
        }

        public float GetCurrentOffsetValue(Tile tile, Time currentTime)
        {
            // After the last stop time every tile returns 0, and the cache is left untouched.
            if (IsOver(currentTime))
                return 0;

            currentValues[tile] = GetOffsetValueAt(tile, currentTime);

            return currentValues[tile];
        }

        public void AddTile(Tile tile, Time currentTime, bool calculateDistanceDelay)
        {
            // Duplicates are ignored, which keeps the two dictionaries in step with AffectedTiles.
            if (AffectedTiles.Contains(tile))
            {
                return;
            }

            AffectedTiles.Add(tile);
            // With calculateDistanceDelay false the tile joins with no delay. The call below
            // records the tile in currentValues, so a later Reset includes it.
            tilesWithTimeOffset.Add(tile, calculateDistanceDelay ? CalculateDistanceDelay(tile, originPosition, distanceDelay) : 0);
            GetCurrentOffsetValue(tile, currentTime);
        }

        public void Reset(Time resetTime)
        {
            shouldStop = true;

            if (stayAtMax)
            {
                foreach (var tile in currentValues.Keys)
                {
                    float max;
                    if (movementType == MovementTypes.UpOnly)
                    {
                        max = Amplitude + movementCorrectionOffset;
                    }
                    else if (movementType == MovementTypes.DownOnly)
                    {
                        max = -Amplitude + movementCorrectionOffset;
                    }
                    else
                    {
                        max = Amplitude;
                    }
                    // Ramp-down time scales with the tile's share of its peak. With rampDownTime 1
                    // and a tile at half of max it takes 0.5 s, and the tile's distance delay is
                    // added on top.
                    float rampDown = GameMath.Abs(rampDownTime > 0 ? rampDownTime * (GetOffsetValueAt(tile, resetTime) / max) : 0);

                    tilesWithTimeOffset.TryGetValue(tile, out var timeOffset);
                    stopTimes[tile] = resetTime + Time.FromSeconds(rampDown + timeOffset);
                }
            }
            else
            {
                // Each tile's phase at the reset time is a fraction in the range 0 to 1, and the
                // tile waits until the next matching point in the cycle.
                foreach (var tile in currentValues)
                {
                    float phase = GetPhaseAt(tile.Key, resetTime);
                    if (movementType == MovementTypes.Normal)
                    {
                        // Time is counted up to the next half-cycle boundary. For example, a phase
                        // of 0.2 at frequency 2 waits 0.3/2 = 0.15 s before the ramp-down starts.
                        float frequencyPart = 0.5f - (phase % 0.5f);

                        stopTimes[tile.Key] = resetTime + Time.FromSeconds((frequencyPart / frequency) + rampDownTime);
                    }
                    else
                    {
                        float diffFrequencyPart = 0;
                        // UpOnly and DownOnly stop at movementCorrectionPhaseOffset, where the
                        // offset is back at 0. For UpOnly (0.75), a phase of 0.5 waits 0.25
                        // cycles, and a phase of 0.9 wraps round and waits 1 + 0.75 - 0.9 = 0.85
                        // cycles; each is divided by frequency.
                        if (phase < movementCorrectionPhaseOffset)
                        {
                            diffFrequencyPart = movementCorrectionPhaseOffset - phase;
                        }
                        else if (phase > movementCorrectionPhaseOffset)
                        {
                            diffFrequencyPart = 1 + movementCorrectionPhaseOffset - phase;
                        }

                        stopTimes[tile.Key] = resetTime + Time.FromSeconds((diffFrequencyPart / frequency) + rampDownTime);
                    }
                }
            }

            if (stopTimes.Any())
            {
                // The whole wave ends at the latest tile stop, and with no tiles it ends at once.
                completeStopAt = stopTimes.Values.Max();
            }
            else
            {
                completeStopAt = resetTime;
            }
        }

        private float GetOffsetValueAt(Tile tile, Time currentTime)
        {
            // Nothing moves before the scheduled start.
            if (currentTime < waveStartTime)
            {
                return 0;
            }

            if (tilesWithTimeOffset.TryGetValue(tile, out var distanceTimeOffset))
            {
                bool hasStopTime = stopTimes.TryGetValue(tile, out var stopTime);
                // Past its own stop time a tile stays at rest, even while other tiles still move.
                if (shouldStop && hasStopTime && stopTime < currentTime)
                {
                    return 0;
                }

                float timeForTile = (currentTime.Seconds - waveStartTime.Seconds);
                // A tile stays at 0 until its distance delay has passed; tileLocationTime is then
                // measured from that moment.
                if (timeForTile > distanceTimeOffset)
                {
                    float tileLocationTime = timeForTile - distanceTimeOffset;
                    float multiplier = 1;

                    if (falloffDistance > 0f)
                    {
                        float distance = Vector3.Distance(tile.GameObject.WorldPosition.WithZ(0), this.originPosition.WithZ(0));
                        // Falloff ignores height. At a flat distance of 7.5 with falloffDistance 2
                        // the multiplier is 1 - 0.5 = 0.5, and it reaches 0 at 7.5 times
                        // falloffDistance.
                        multiplier *= 1f - GameMath.Clamp01(distance / 7.5f / falloffDistance);
                    }
                    if (tileLocationTime < rampUpTime && rampUpTime > 0)
                    {
                        //ramping up
                        multiplier *= GameMath.Clamp01(tileLocationTime / rampUpTime);
                    }

                    // In the last rampDownTime seconds before the stop the amplitude shrinks
                    // linearly. For example, with rampDownTime 0.5 and 0.25 s left, the multiplier
                    // halves.
                    if (shouldStop && rampDownTime > 0 && hasStopTime && ((stopTimes[tile].Seconds - currentTime.Seconds) <= rampDownTime))
                    {
                        float remainingTime = stopTimes[tile].Seconds - currentTime.Seconds;
                        multiplier *= remainingTime / rampDownTime;
                    }

                    if (stayAtMax)
                    {
                        //we ignore the offset and just move it to max so we don't have to recalculate it all the time
                        float value = 0;
                        if (movementType == MovementTypes.UpOnly)
                        {
                            value = this.Amplitude + movementCorrectionOffset;
                        }
                        else if (movementType == MovementTypes.DownOnly)
                        {
                            value = -this.Amplitude + movementCorrectionOffset;
                        }
                        else if (movementType == MovementTypes.Normal)
                        {
                            value = this.Amplitude;
                        }
                        return value * multiplier;
                    }
                    // The phase is a fraction of one cycle. Frequency 2 after 0.1 s gives 0.2, an
                    // angle of 72 degrees when no other offsets apply.
                    var currentPhase = ((frequency * tileLocationTime) + phaseOffset + movementCorrectionPhaseOffset) % 1;
                    return multiplier * (Amplitude * GameMath.Sin(Angle.FromDegrees(currentPhase * 360)) + movementCorrectionOffset);
                }
            }

            return 0;
        }

        private float GetPhaseAt(Tile tile, Time time)
        {
            // A tile that is not found counts as having no delay.
            tilesWithTimeOffset.TryGetValue(tile, out var distanceTimeOffset);
            float tileLocationTime = (time.Seconds - waveStartTime.Seconds) - distanceTimeOffset;
            float phase = ((frequency * tileLocationTime) + phaseOffset + movementCorrectionPhaseOffset) % 1;
            // In C#, % keeps the sign of the dividend, so tiles whose delay has not yet passed
            // give a negative phase. It is shifted into the range 0 to 1 here, so -0.2 becomes
            // 0.8.
            return phase < 0 ? phase + 1 : phase;
        }

        private float CalculateDistanceDelay(Tile tile, Vector3 fromPosition, float distanceBasedDelay)
        {
            // A negative delay factor disables the delay. At factor 0.2, a tile at distance 15
            // starts 15 / 7.5 * 0.2 = 0.4 s late.
            if (distanceBasedDelay >= 0)
            {
                float distance = Vector3.Distance(fromPosition, tile.GameObject.WorldPosition);
                return (distance / 7.5f) * distanceBasedDelay;
            }
            return 0f;
        }
    }

    public class BoardWaveEffect
    {
        public BoardWaveEffector.MovementTypes MovementType { get; set; }
        public bool StayAtMax { get; set; }
        public float Frequency { get; set; }
        public float Amplutide { get; set; }
        public float DistanceDelay { get; set; }
        public float RampUpTime { get; set; }
        public float RampDownTime { get; set; }
        public float FalloffDistance { get; set; }

        public Ixtarex.Engine.Time TimedTapDelay { get; set; }
        public Ixtarex.Engine.Time ExplosionWaveLength { get; set; }
    }
}
