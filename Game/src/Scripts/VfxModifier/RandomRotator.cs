/*
 * VFX modifier that applies a random rotation in object space, drawn from a configured quaternion
 * range.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class RandomRotator : IVfxModifier
    {
        public Range<Quaternion> Rotation { get; set; }
        public Action<GameObject> Action => Rotate;

        /// <summary>
        /// Each read draws X, Y, Z and W independently between the matching Min and Max components.
        /// </summary>
        public Quaternion RandomRotation => new(){
             X = Random.Range(Rotation.Min.X, Rotation.Max.X),
             Y = Random.Range(Rotation.Min.Y, Rotation.Max.Y),
             Z = Random.Range(Rotation.Min.Z, Rotation.Max.Z),
             W = Random.Range(Rotation.Min.W, Rotation.Max.W)
        };

        public void Rotate(GameObject gameObject) => gameObject.Rotate(RandomRotation, GameObject.Space.Object);
    }
}
