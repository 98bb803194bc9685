/*
 * A timed value on a track that may mark a clip. TimeEnd equals TimeBegin, a zero-length keyframe,
 * unless the track's target is an animator and Value is a clip name string.
 */
using Newtonsoft.Json;
using System;

namespace Ixtarex.Engine
{
    public class Keyframe
    {
        public Track Track { get; set; }
        /// <summary>
        /// Linear search of the owning track's list; -1 once detached from it.
        /// </summary>
        public int Index => Track.Keyframes.IndexOf(this);
        public float TimeBegin {
            get;
            set;
        }
        public object Value;
        public bool IsClip { get; set; }
        public float TimeEnd
        {
            get
            {
                var playable = Track?.Property?.Instance;
                if (playable is Ixtarex.Engine.IAnimator)
                {
                    if(Value is string)
                        return TimeBegin + (playable as Ixtarex.Engine.IAnimator).GetClipLength((playable as Ixtarex.Engine.IAnimator).GetClipIndex(Value as string)) / 1000f;
                }

                return TimeBegin;
            }
        }
        public Keyframe() { }

        public Keyframe(Track track, float timeBegin, object value, bool isClip = false)
        {
            Track = track;

            TimeBegin = timeBegin;

            Value = value;
            IsClip = isClip;
        }

        public Keyframe(Keyframe kf)
        {
            Track = kf.Track;
            TimeBegin = kf.TimeBegin;
            Value = kf.Value;
            IsClip = kf.IsClip;
        }

        public Keyframe Clone()
        {
            // Shallow copy: Track and a reference-type Value are shared with the original.
            return this.MemberwiseClone() as Keyframe;
        }

        public const float TimeDistanceThreshold = 5.0E-3f;
    }

}
