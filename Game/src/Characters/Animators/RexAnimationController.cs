/*
 * Registers a Rex controller component whose whole behavior comes from the decorable character
 * animation controller base.
 */
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Characters.Animators
{
    [Component(@"Animations/CharacterAnimationController/Rex", Target = ComponentTarget.GameObject, AllowMultiple = false)]
    public class RexAnimationController : DecorableCharacterAnimationController
    {
        
    }
}
