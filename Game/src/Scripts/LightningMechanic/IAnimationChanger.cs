/*
 * Single-method contract for switching an object's current animation.
 */
namespace Game.Scripts.LightningMechanic
{
    public interface IAnimationChanger
    {
        void ChangeAnimation();
    }
}
