/*
 * Character animation clip names as string constants. Each value is the lowercase,
 * underscore-separated form of its identifier, for example SkillReadyIdle is "skill_ready_idle".
 */
namespace Game.Characters.Animators
{
    public static class ClipName
    {
        public const string Celebration = "celebration";
        public const string CelebrationLong = "celebration_long";
        public const string Idle = "idle";
        public const string IdleRandom1 = "idle_random_1";
        public const string IdleRandom2 = "idle_random_2";
        public const string Sad = "sad";
        public const string SkillReady = "skill_ready";
        public const string SkillReadyIdle = "skill_ready_idle";
        public const string SkillUse = "skill_use";
        public const string Waving = "waving";
    }
}
