/*
 * Base for flyer movements: callers set the object, target, duration and finish callback, then
 * call SetupGameObjectForMovement to start the motion.
 */
using System;
using Game.Flyer;
using Ixtarex.Engine;

namespace Game.Animation.FlyerAnimator.Movement
{
    public abstract class Movement
    {
        public GameObject GameObject { get; set; }
        public FlyerPosition EndWorldPosition { get; set; }
        public Time Duration { get; set; }
        public Action OnFinishMovement { get; set; }

        public abstract void SetupGameObjectForMovement();
    }
}
