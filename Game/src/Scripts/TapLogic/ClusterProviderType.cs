/*
 * Sources that can produce a cluster, User at zero through Targeted at eleven; IHittable.Hit
 * receives one.
 */
namespace Game.Scripts.TapLogic
{
    public enum ClusterProviderType
    {
        User,
        Tapped,
        Skill,
        SkillClusterizer,
        ExplosiveBooster,
        Powerup,
        PowerupCombinator,
        Area,
        LevelendBombing,
        Turtle,
        Timed,
        Targeted
    }
}
