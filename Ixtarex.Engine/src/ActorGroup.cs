/*
 * Binds one game object to the tracks that animate it and plays them at a given time. Play first
 * applies each track whose target is not ICinematicPlayable. It then runs playable targets only
 * where a keyframe is active, letting the lower Priority value win on a shared property, and
 * passes the time on to sub-cinematic targets. GameObject must be set, by the constructor or
 * ResolveGameObject, before tracks resolve their properties.
 */
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class ActorGroup
    {
        public Cinematic Cinematic { get; protected set; }
        public GameObject GameObject { get; set; }
        public List<Track> Tracks { get; protected set; } = new List<Track>();
        public ActorGroup() { }
        public ActorGroup(Cinematic cinematic, GameObject gameObject = null)
        {
            Cinematic = cinematic;
            GameObject = gameObject;
        }

        public void Play(float time)
        {
            foreach (var track in Tracks.Where(x => !(x.Property.Instance is ICinematicPlayable)))
                track.Play(time);
            foreach (var track in Tracks)
            {
                if (track.Property.Instance is ICinematicPlayable)
                {
                    // Playable targets get no call at all while no keyframe covers time.
                    if (track.GetKeyFrameIndexAt(time) != -1)
                    {
                        // Skips this track when another track on the same property and
                        // sub-property has a lower Priority value and also has a keyframe at time;
                        // equal priorities both play.
                        if (Tracks.Any(x => x.Property.FullName == track.Property.FullName && x.SubProperty?.FullName == track.SubProperty?.FullName && x.Priority < track.Priority && x.ActorGroup == track.ActorGroup && x.GetKeyFrameIndexAt(time) != -1))
                            continue;
                        track.Play(time);
                        var activePlayable = track.Property.Instance;
                        var playable = activePlayable as ICinematicPlayable;
                        if (playable.Active && track.CurrentKeyframe.IsClip)
                        {
                            if (activePlayable is IAnimator)
                            {
                                var animator = activePlayable as IAnimator;
                                // Time inside the clip. For a looping animator it wraps by the
                                // clip length divided by 1000: a length of 2000, a keyframe at 1.0
                                // and time 6.5 give 5.5 % 2 = 1.5.
                                float playTime = (time - track.CurrentKeyframe.TimeBegin);
                                if (animator.Loop)
                                    playTime %= animator.CurrentClipLength / 1000f;
                                playable.Play(time, playTime);
                            }
                            else
                            {
                                playable.Play(time, time - track.CurrentKeyframe.TimeBegin);
                            }
                        }
                    }
                }
                // Runs for every such track whether or not a keyframe is active, so a nested
                // cinematic follows the parent's clock.
                if (track.Property.Instance is SubCinematicComponent)
                {
                    (track.Property.Instance as SubCinematicComponent).Play(time);
                }
            }
        }

        public IEnumerable<Track> FindProperty(string name)
        {
            foreach (var track in Tracks)
            {
                if (track.Property.Name == name)
                    yield return track;
            }
        }

        public string GameObjectPath;
        /// <summary>
        /// "__self__" maps to root itself. Other paths are searched under root first, then from the
        /// world root. Returns whether a match was found and leaves GameObject null if not.
        /// </summary>
        public bool ResolveGameObject(GameObject root)
        {
            if (GameObjectPath == "__self__")
            {
                GameObject = root;
                return true;
            }
            GameObject = root.FindObject(GameObjectPath);
            if (GameObject == null)
                GameObject = root.World.Root.FindObject(GameObjectPath);
            return GameObject != null;
        }
    }

}
