/*
 * Holds a cinematic's timeline: its clips and actor groups and, through them, every track and
 * keyframe, over a default span of 0 to 30. Lookups find actor groups by game object or by name,
 * and gather a game object's X, Y and Z transform tracks. Editing code reports changes through the
 * On... methods, which forward to the matching events only while EnableRaiseEvent is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class Cinematic
    {
        public float TimeBegin = 0f;
        public float TimeEnd = 30;
        public List<Clip> Clips = new List<Clip>();
        public List<ActorGroup> ActorGroups = new List<ActorGroup>();
        /// <summary>
        /// Flattened views are rebuilt on each enumeration, so they reflect later additions to
        /// ActorGroups and Tracks.
        /// </summary>
        public IEnumerable<Track> AllTracks => ActorGroups.SelectMany(ag => ag.Tracks);
        public IEnumerable<Keyframe> AllKeyframes => AllTracks.SelectMany(t => t.Keyframes);

        /// <summary>
        /// While false, every On... call is dropped rather than queued, so subscribers miss changes
        /// made in that window.
        /// </summary>
        public bool EnableRaiseEvent = true;

        public CinematicComponent Owner;

        public Cinematic()
        {
        }

        public ActorGroup FindActor(GameObject gameObject)
        {
            // Returns the first group bound to gameObject, or null when none is.
            return ActorGroups.Where(actor => actor.GameObject == gameObject).FirstOrDefault();
        }

        public ActorGroup FindActor(string name)
        {
            return ActorGroups.Where(actor => actor.GameObject.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Collects the tracks of every group bound to gameObject whose property is named
        /// transform, then picks the first track with sub-property X, Y and Z. A missing axis gives
        /// null in its slot. The query is deferred and runs once per axis.
        /// </summary>
        protected Tuple<Track, Track, Track> GetTransformTrack(GameObject gameObject, string transform)
        {
            var tracks = ActorGroups.Where(actorGroup => actorGroup.GameObject == gameObject)
                .SelectMany(actorGroup => actorGroup.Tracks, (actorGroup, track) => new { actorGroup, track })
                .Where(a => a.track.Property.Name == transform)
                .Select(a => a.track);
            return Tuple.Create(
            tracks.Where(t => t.SubProperty.Name == "X").FirstOrDefault(),
            tracks.Where(t => t.SubProperty.Name == "Y").FirstOrDefault(),
            tracks.Where(t => t.SubProperty.Name == "Z").FirstOrDefault()
            );
        }

        /// <summary>
        /// Example: LocalPosition tracks with only X and Z sub-properties yield (xTrack, null,
        /// zTrack).
        /// </summary>
        public Tuple<Track, Track, Track> GetLocalPositionTrack(GameObject gameObject) 
            => GetTransformTrack(gameObject, "LocalPosition");
        public Tuple<Track, Track, Track> GetLocalRotationTrack(GameObject gameObject) 
            => GetTransformTrack(gameObject, "LocalRotation");
        public Tuple<Track, Track, Track> GetLocalScaleTrack(GameObject gameObject) 
            => GetTransformTrack(gameObject, "LocalScale");

        #region Events

        public event EventHandler<CinematicEvent<ActorGroup>> ActorGroupAdded;

        public event EventHandler<CinematicEvent<ActorGroup>> ActorGroupRemoved;

        public event EventHandler<CinematicEvent<ActorGroup>> ActorGroupChanged;

        public event EventHandler<CinematicEvent<Track>> TrackAdded;

        public event EventHandler<CinematicEvent<Track>> TrackRemoved;

        public event EventHandler<CinematicEvent<Keyframe>> KeyframeAdded;

        public event EventHandler<CinematicEvent<Keyframe>> KeyframeRemoved;

        public event EventHandler<CinematicEvent<Keyframe>> KeyframeMoved;

        public event EventHandler<CinematicEvent<Clip>> ClipAdded;

        public event EventHandler<CinematicEvent<Clip>> ClipRemoved;

        public event EventHandler<CinematicEvent<Clip>> ClipModified;
        
        /// <summary>
        /// The handler arrives as a value, so the null check and the call see the same delegate
        /// even if a subscriber leaves in between.
        /// </summary>
        private void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, object source, TEventArgs e)
        {
            if (EnableRaiseEvent)
            {
                if (eventHandler != null)
                    eventHandler(source, e);
            }
        }

        public void OnActorGroupAdded(object source, CinematicEvent<ActorGroup> e)
        {
            RaiseEvent(ActorGroupAdded, source, e);
        }

        public void OnActorGroupRemoved(object source, CinematicEvent<ActorGroup> e)
        {
            RaiseEvent(ActorGroupRemoved, source, e);
        }

        public void OnActorGroupChanged(object source, CinematicEvent<ActorGroup> e)
        {
            RaiseEvent(ActorGroupChanged, source, e);
        }

        public void OnTrackAdded(object source, CinematicEvent<Track> e)
        {
            RaiseEvent(TrackAdded, source, e);
        }

        public void OnTrackRemoved(object source, CinematicEvent<Track> e)
        {
            RaiseEvent(TrackRemoved, source, e);
        }

        public void OnKeyframeAdded(object source, CinematicEvent<Keyframe> e)
        {
            RaiseEvent(KeyframeAdded, source, e);
        }

        public void OnKeyframeRemoved(object source, CinematicEvent<Keyframe> e)
        {
            RaiseEvent(KeyframeRemoved, source, e);
        }

        /// <summary>
        /// Subscribers to KeyframeMoved receive this; there is no separate modified event.
        /// </summary>
        public void OnKeyframeModified(object source, CinematicEvent<Keyframe> e)
        {
            RaiseEvent(KeyframeMoved, source, e);
        }

        public void OnClipAdded(object source, CinematicEvent<Clip> e)
        {
            RaiseEvent(ClipAdded, source, e);
        }

        public void OnClipRemoved(object source, CinematicEvent<Clip> e)
        {
            RaiseEvent(ClipRemoved, source, e);
        }

        public void OnClipModified(object source, CinematicEvent<Clip> e)
        {
            RaiseEvent(ClipModified, source, e);
        }
        #endregion
    }
}
