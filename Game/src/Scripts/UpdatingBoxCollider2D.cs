/*
 * Box collider that, on every update, copies its game object's world position and Z rotation into
 * an assigned 2D rigid body, and logs an error instead when no body is assigned.
 */
using Ixtarex.Engine;
using Game.Utils;
using Debug = Ixtarex.Engine.Debug;

namespace Game.Scripts
{
    [WithFlags(false)]
    public class UpdatingBoxCollider2D : BoxCollider2D
    {
        public RigidBody2D RigidBody2D { get; set; }

        public override void OnStart()
        {
            // OnUpdate repeats this check because the body can be assigned or cleared after start.
            if (RigidBody2D == null)
            {
                Debug.LogError("Updating box collider " + GameObject + " has no rigid body to update");
                return;
            }
        }

        public override void OnUpdate()
        {
            if (RigidBody2D == null)
            {
                Debug.LogError("Updating box collider " + GameObject + " has no rigid body to update");
                return;
            }

            UpdatePosition();
            UpdateRotation();
        }

        private void UpdatePosition()
        {
            RigidBody2D.SetPosition(GameObject.WorldPosition.ToVector2());
        }

        public void UpdateRotation()
        {
            var yawPitchRoll = GameObject.WorldRotation.YawPitchRoll;
            // The roll (Z) in degrees is negated, so a roll of 30 gives an angle of -30 degrees.
            var angle = Angle.FromDegrees(-yawPitchRoll.Z);
            RigidBody2D.SetRotation(angle);
        }
    }
}
