/*
 * Internal hook tied to a CharacterAnimationController that reacts to activated skill clusters and
 * to animator events.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    internal interface IDecorator
    {
        CharacterAnimationController CharacterAnimationController { get; set; }
        void OnSkillClusterActivated(Cluster cluster);
        void Animator_EventHandlers(object sender, AnimatorEventArgs e);
    }
}
