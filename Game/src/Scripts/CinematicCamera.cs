/*
 * Holds camera pose data: position, look target, rotation as both Euler angles and a quaternion,
 * and field of view. Nothing here keeps the two rotation forms in agreement.
 */
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class CinematicCamera
    {
        public Vector3 WorldPosition { get; set; }
        public Vector3 Target { get; set; }
        public Vector3 WorldRotationEuler { get; set; }
        public Quaternion WorldRotation { get; set; }
        public Angle FOV { get; set; }
    }
}
