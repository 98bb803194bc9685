/*
 * Drives one garland bulb through OFF, ON and DESTROYED with its embedded animator, and reports
 * each finished transition through an event that GarlandMaster listens to. A hit on an OFF part
 * plays the one-shot turn_on clip; its clipEnd switches to the looping idle_on clip and sets ON.
 * PlayDestroyAnimation spawns a VFX and plays destroy, whose clipEnd sets DESTROYED. At start, and
 * in the editor while not running, the part snaps the nearest point of each catenary to its pivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Scripts.Garland
{
    [Component("Scripts/GarlandPart")]
    public class GarlandPart : Component, IHittable
    {
        public event Action OnTurnAnimationFinished;
        public event Action OnDestroyAnimationFinished;
        /// <summary>
        /// Looked up on every access rather than stored.
        /// </summary>
        public Tile Tile => GetComponent<Tile>();
        public EmbeddedAnimatorComponent Animator { get; set; }
        public GarlandState State { get; set; } = GarlandState.OFF;
        public List<GameObject> Catenaries { get; set; } = new List<GameObject>();
        public GameObject PivotObject { get; set; }
        public Vector3 Pivot => PivotObject.WorldPosition;
        public string DestroyVFXTemplateName { get; set; }

        public override void OnStart()
        {
            Animator.Loop = true;
            UpdateCatenaries();
        }

        public void Hit(ClusterProviderType clusterProviderType)
        {
            // Hits while ON or DESTROYED are ignored. A part that is turning on stays OFF until
            // its clip ends, so it can be hit again; the clip-end handler is kept to one.
            if (State == GarlandState.OFF)
            {
                Tile.IsInMagnetic = true;
                Animator.Loop = false;
                Animator.CurrentClipName = "turn_on";
                Animator.EventHandlers -= SwitchEventHandler;
                Animator.EventHandlers += SwitchEventHandler;
            }
        }

        internal void PlayDestroyAnimation()
        {
            World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(DestroyVFXTemplateName,
                GameObject.WorldPosition, null);

            Animator.Loop = false;
            Animator.CurrentClipName = "destroy";
            Animator.EventHandlers += DestroyEventHandler;
        }

        private void DestroyEventHandler(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // Unsubscribing first means clipEnd events of later clips no longer reach this
                // handler.
                Animator.EventHandlers -= DestroyEventHandler;
                State = GarlandState.DESTROYED;
                OnDestroyAnimationFinished?.Invoke();
            }
        }

        private void SwitchEventHandler(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                Animator.EventHandlers -= SwitchEventHandler;
                Animator.CurrentClipName = "idle_on";
                Animator.Loop = true;
                // State is set before the event fires, so a listener that checks every part
                // already counts this one as ON.
                State = GarlandState.ON;
                OnTurnAnimationFinished?.Invoke();
            }
        }

        public override void OnEditorUpdate()
        {
            if (World.PlayMode != PlayMode.Running)
            {
                UpdateCatenaries();
            }
        }

        private void UpdateCatenaries()
        {
            if (Catenaries == null)
                return;

            foreach (var catenary in Catenaries)
            {
                var points = catenary.GetCatenaryPoints();
                // Finds the rope point nearest this part and moves it onto the pivot. For points
                // (0,0), (5,0) and (10,0) with the part at (4,1), the point at index 1 is replaced
                // by the pivot's 2D position.
                var closestPoint = points.MinBy(p => Vector2.Distance(p, GameObject.WorldPosition.ToVector2()));
                int closestPointIndex = points.IndexOf(closestPoint);
                closestPoint = Pivot.ToVector2();
                // Writes back only when the point actually changes, so the editor update does not
                // reset the rope's points every frame.
                if (points[closestPointIndex] != closestPoint)
                {
                    points[closestPointIndex] = closestPoint;
                    catenary.SetCatenaryPoints(points);
                }
            }
        }

        public enum GarlandState
        {
            OFF,
            ON,
            DESTROYED,
        }
    }
}
