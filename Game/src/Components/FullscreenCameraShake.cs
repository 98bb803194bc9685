/*
 * Plays a named camera shake clip through the assigned CameraShake while lifting the listed
 * exception objects out of their hierarchy for the duration. StartShake and StopShake are paired
 * by the isShaking flag, and each refuses with a warning when called in the wrong state. On start,
 * each exception's old parent is queued and the object is moved to this object's parent. On stop,
 * the queued parents are handed back in the same list order.
 */
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Components
{
    public class FullscreenCameraShake : Component, ICameraShake
    {
        public CameraShake ChameraShake { get; set; }
        public List<GameObject> ShakeExceptions { get; set; }

        private readonly Queue<GameObject> parents = new Queue<GameObject>();
        /// <summary>
        /// Guards the pairing, so exceptions are reparented once per shake and restored once.
        /// </summary>
        private bool isShaking = false;

        public override void OnStop()
        {
            // Logs a warning when the component stops while no shake is running.
            StopShake();
        }

        public void StartShake(string clipName, float timeScale = 1.0f)
        {
            if (isShaking)
            {
                LogWarning("FullscreenCameraShake is already shaking but StartShake is called!");
                return;
            }

            if (!ChameraShake.CanShake())
            {
                LogWarning("FullscreenCameraShake ChameraShake cannot shake but StartShake is called!");
                return;
            }

            isShaking = true;
            // Runs before the clip starts, so the exceptions are already detached on its first
            // frame.
            UnparentShakeExceptionsFromShake();
            ChameraShake.StartShake(clipName, timeScale);
        }

        public void StopShake()
        {
            if (!isShaking)
            {
                LogWarning("FullscreenCameraShake is already stopped shaking but StopShake is called!");
                return;
            }

            isShaking = false;
            ChameraShake.StopShake();
            RevertShakeExceptionsParenting();
        }

        private void UnparentShakeExceptionsFromShake()
        {
            if (ShakeExceptions == null)
            {
                return;
            }

            foreach (var go in ShakeExceptions)
            {
                // Queue order follows list order, and the revert step relies on that to match each
                // object with its own parent.
                parents.Enqueue(go.Parent);
                go.Parent = GameObject.Parent;
            }
        }

        private void RevertShakeExceptionsParenting()
        {
            if (parents.None())
            {
                return;
            }

            // Dequeues one parent per list entry, so the list must hold the same objects in the
            // same order as when the shake started.
            for (var i = 0; i < ShakeExceptions.Count; i++)
            {
                ShakeExceptions[i].Parent = parents.Dequeue();
            }
        }
    }
}
