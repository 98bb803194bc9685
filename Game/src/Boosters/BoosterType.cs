/*
 * Booster kinds, including combined boosters, tutorial variants, SPECIAL_BOOSTER and ExtraMove.
 * Values follow declaration order from 0, so reordering members changes their numbers.
 */
namespace Game.Boosters
{
    public enum BoosterType
    {
        BoosterBomb,
        BoosterRocket,
        BoosterDiscoBall,
        BoosterHammer,
        BoosterSkillCharge,
        BoosterRearrange,
        BoosterRowClearer,
        BoosterColumnClearer,
        BoosterRocketBomb,
        BoosterRocketDiscoBall,
        BoosterBombDiscoBall,
        BoosterRocketBombDiscoBall,
        BoosterRocketTutorial,
        BoosterBombTutorial,
        BoosterDiscoBallTutorial,
        BoosterHammerTutorial,
        SPECIAL_BOOSTER,
        ExtraMove
    }
}
