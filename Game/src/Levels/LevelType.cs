/*
 * Kinds of level; the aliases at the end share values with Main, PostProgress or LevelChallenge,
 * so they compare equal to those, and a switch cannot list an alias beside its target.
 */
namespace Game.Levels
{
    public enum LevelType
    {
        Unknown,
        Main,
        SideProgressEvent,
        PostProgress,
        LevelChallenge,
        Bonus,
        LittleDataConflict,
        ReachTouchdown,
        LevelTypeDailyChallenge,
        Region = Main,
        Campaign = Main,
        NonPostProgress = Main,
        PostProgressRegion = PostProgress,
        SocialEvent = LevelChallenge,
        LEVEL_TYPE_EPISODE = LevelChallenge
    }
}
