/*
 * Base for character skills that act as Skill-type cluster providers; subclasses decide when
 * activation is allowed and what it does to a cluster.
 */
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.CharacterSkills
{
    public abstract class CharacterSkillBase : ClusterProviderBase
    {
        public override ClusterProviderType ProviderType => ClusterProviderType.Skill;

        public abstract bool CanActivate();

        public abstract void ActivateSkill(Cluster cluster);
    }
}
