/*
 * Applies keyframed values at a given time to one resolved property, or to its sub-property when
 * one is set. Play chooses interpolated or stepped playback by the type of the first keyframe, so
 * keyframes are expected to be one kind and sorted by TimeBegin. Interpolated playback holds the
 * end values outside the range and evaluates the segment around time. Stepped playback applies the
 * latest active keyframe and records it in CurrentKeyframe for ActorGroup.
 * CreatePropertyReferences must run before playback.
 */
using Ixtarex.Util;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class Track
    {
        public string PropertyPath;
        public string SubPropertyPath;
        public List<Keyframe> Keyframes { get; protected set; } = new List<Keyframe>();

        public ActorGroup ActorGroup { get; protected set; }
        public PropertyReference Property { get;set; }
        public PropertyReference SubProperty { get;set; }

        /// <summary>
        /// Last keyframe applied by stepped playback, reset to null when none is active;
        /// interpolated playback never sets it.
        /// </summary>
        public Keyframe CurrentKeyframe;

        /// <summary>
        /// In ActorGroup.Play the lower value wins between overlapping tracks on the same property.
        /// </summary>
        public int Priority { get; set; }

        public Track()
        {
            
        }

        public Track(ActorGroup actorGroup)
        {
            ActorGroup = actorGroup;
        }

        public bool CreatePropertyReferences()
        {
            Property = CinematicConverter.CreatePropertyReferences(ActorGroup.GameObject, PropertyPath);
            SubProperty = String.IsNullOrEmpty(SubPropertyPath) ? null: CinematicConverter.CreatePropertyReferences(ActorGroup.GameObject, SubPropertyPath);
            // Success depends on Property alone; an empty SubPropertyPath leaves SubProperty null,
            // so values go to Property.
            return Property != null;
        }

        public void Play(float time)
        {
            if (Keyframes.Count == 0)
                return;

            // interpolation
            if (Keyframes[0] is KeyframeInterpolable)
                PlayInterpolableAt(time);
            else
                PlayNonInterpolableAt(time);
        }

        public void PlayInterpolateOnly(float time)
        {
            if (Keyframes.Count == 0)
                return;

            // interpolation
            if (Keyframes[0] is KeyframeInterpolable)
                PlayInterpolableAt(time);
        }

        public void PlayNonInterpolateOnly(float time)
        {
            if (Keyframes.Count == 0)
                return;

            if (!(Keyframes[0] is KeyframeInterpolable))
                PlayNonInterpolableAt(time);
        }

        /// <summary>
        /// Evaluates without writing to the property; NaN when there are no keyframes.
        /// </summary>
        public float Simulate(float time)
        {
            return PlayInterpolableAt(time, false);
        }

        float PlayInterpolableAt(float time, bool commitValue = true)
        {

            if (Keyframes.Count == 0)
                return float.NaN;

            float result = float.NaN;

            // Before the first keyframe and after the last, the end values are held. A NaN result
            // is never written. The (float) casts need Value to be a boxed float.
            if (time <= Keyframes[0].TimeBegin)
            {
                result = (float)Keyframes[0].Value;
            }
            else if (time >= Keyframes.Last().TimeBegin)
            {
                result = (float)Keyframes.Last().Value;
            }
            else
            {
                if (Keyframes.Count >= 2 && GetClosestKeyframe(time, out Keyframe kf1, out Keyframe kf2))
                {
                    result = EvaluateKeyframes(kf1 as KeyframeInterpolable, kf2 as KeyframeInterpolable, time);
                }
            }

            if (float.IsNaN(result))
                commitValue = false;

            if (commitValue)
                if (SubProperty == null)
                {
                    Property.SetValue(result);
                }
                else
                {
                    SubProperty.SetValue(result);
                }

            return result;
        }

        void PlayNonInterpolableAt(float time)
        {
            if (Keyframes.Count == 0)
                return;

            // non-interpolation
            Keyframe currentKeyframe = null;
            int index = GetKeyFrameIndexAt(time);
            if (index != -1)
                currentKeyframe = Keyframes[index];
            if (currentKeyframe != null)
            {
                // A keyframe is written only when it changes, except clips, which are written on
                // every call.
                if (currentKeyframe != CurrentKeyframe || currentKeyframe.IsClip)
                {
                    (SubProperty ?? Property).SetValue(currentKeyframe.Value);
                    CurrentKeyframe = currentKeyframe;
                }
            }
            else
            {
                CurrentKeyframe = null;
            }
        }

        /// <summary>
        /// Scans from the end, so later keyframes win. A zero-length keyframe matches any time at
        /// or after its start; a spanned one matches only within [TimeBegin, TimeEnd). Example: a
        /// point at 0 and a clip from 2 to 3.5 give 1 at time 2.5, 0 at time 4 and -1 at time -1.
        /// </summary>
        public int GetKeyFrameIndexAt(float time)
        {
            for (int i = Keyframes.Count - 1; i >= 0; i--)
            {
                if (Keyframes[i].TimeBegin != Keyframes[i].TimeEnd)
                {
                    if (Keyframes[i].TimeBegin <= time && Keyframes[i].TimeEnd > time)
                        return i;
                }
                else if (Keyframes[i].TimeBegin <= time)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first pair whose right keyframe starts at or after time. With starts 0, 1, 3
        /// and time 2 it yields the keyframes at 1 and 3.
        /// </summary>
        public bool GetClosestKeyframe(float time, out Keyframe kf1, out Keyframe kf2)
        {
            kf1 = null;
            kf2 = null;
            if (Keyframes.Count < 2)
                return false;
            for (int i = 1; i < Keyframes.Count; i++)
            {
                if (time <= Keyframes[i].TimeBegin)
                {
                    kf1 = Keyframes[i - 1];
                    kf2 = Keyframes[i];
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// One instance per track, whose four points each evaluation overwrites.
        /// </summary>
        CubicBezier cubicBezier = new CubicBezier();
        public float EvaluateKeyframes(KeyframeInterpolable k1, KeyframeInterpolable k2, float time)
        {
            if (time <= k1.TimeBegin)
                return (float)k1.Value;
            if (time >= k2.TimeBegin)
                return (float)k2.Value;

            switch (k1.InterpolationMode)
            {
                case KeyframeInterpolationMode.Constant:
                    // Time is already below k2.TimeBegin here, so this yields k1.Value, a step.
                    return (float)(time < k2.TimeBegin ? k1.Value : k2.Value);

                case KeyframeInterpolationMode.Linear:
                    // Example: k1 at (1, 10), k2 at (3, 20) and time 2 give ratio 0.5 and value
                    // 15.
                    float ratio = (time - k1.TimeBegin) / (k2.TimeBegin - k1.TimeBegin);
                    return (float)k1.Value + ((float)k2.Value - (float)k1.Value) * ratio;

                default:
                    cubicBezier.P0 = new Vector2(k1.TimeBegin, (float)k1.Value);
                    cubicBezier.P1 = new Vector2(k1.OutTangent.X, k1.OutTangent.Y);
                    cubicBezier.P2 = new Vector2(k2.InTangent.X, k2.InTangent.Y);
                    cubicBezier.P3 = new Vector2(k2.TimeBegin, (float)k2.Value);
                    // GetY receives the absolute time, not a 0 to 1 ratio.
                    return cubicBezier.GetY(time);
            }
        }

        public Vector2 GetTangent(KeyframeInterpolable k1, KeyframeInterpolable k2, float time)
        {
            float ratio = (time - k1.TimeBegin) / (k2.TimeBegin - k1.TimeBegin);
            cubicBezier.P0 = new Vector2(k1.TimeBegin, (float)k1.Value);
            cubicBezier.P1 = new Vector2(k1.OutTangent.X, k1.OutTangent.Y);
            cubicBezier.P2 = new Vector2(k2.InTangent.X, k2.InTangent.Y);
            cubicBezier.P3 = new Vector2(k2.TimeBegin, (float)k2.Value);
            // Unlike EvaluateKeyframes, this passes the normalized ratio.
            return cubicBezier.GetTangentValue(ratio);

        }

        #region Keyframe Operations
        public virtual void InsertKeyframe(Keyframe kf, float time, bool fixFirstKey = false)
        {
            // Inserts after every other keyframe that starts at or before time; kf itself is not
            // counted. Example: starts 0, 1, 3 and time 1 give index 2, after the keyframe at 1.
            Keyframes.Insert(GetLogicalKeyframeIndex(kf, time), kf);
        }

        public int GetLogicalKeyframeIndex(Keyframe kf, float time)
        {
            int index = 0;
            foreach (Keyframe other in Keyframes)
            {
                if (kf != other && time >= other.TimeBegin)
                    index += 1;
            }
            return index;
        }

        #endregion
    }
}
