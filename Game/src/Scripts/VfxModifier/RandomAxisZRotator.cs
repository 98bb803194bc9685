/*
 * VFX modifier that turns an object by a random angle about its own Z axis.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class RandomAxisZRotator : IVfxModifier
    {
        public Action<GameObject> Action => Rotate;

        public void Rotate(GameObject gameObject)
        {
            var rotationQuaternion = CalculateRandomRotationZ();
            gameObject.Rotate(rotationQuaternion, GameObject.Space.Object);
        }

        public Quaternion CalculateRandomRotationZ()
        {
            float xValue = 0.0f, yValue = 0.0f;
            // A half angle between 0 and π gives a turn of 0 to 2π. With a half angle of π/4, z
            // and w are both about 0.707, a unit quaternion for a 90° turn about Z.
            var halfAngle = Random.Range(0.0f, (float)Math.PI);
            var zValue = (float)Math.Sin(halfAngle);
            var scalar = (float)Math.Cos(halfAngle);
            var quaternion = Quaternion.FromBaseValues( xValue, yValue, zValue, scalar);
            return quaternion;
        }
    }
}
