/*
 * Builds a rotation from Euler angles in degrees, taking Y as yaw, X as pitch and Z as roll.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class QuaternionUtil
    {
        public static Quaternion FromEulerDegrees(Vector3 v)
        {
            return Quaternion.FromYawPitchRoll(Angle.FromDegrees(v.Y), Angle.FromDegrees(v.X), Angle.FromDegrees(v.Z));
        }
    }
}
