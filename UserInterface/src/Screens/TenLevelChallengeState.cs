/*
 * Component holding a score and a count of completed levels, both plain settable integers.
 */
using Ixtarex.Engine;


namespace UserInterface.Screens
{
    public class TenLevelChallengeState : Component
    {
        public int Score             { get; set; }
        public int LevelsCompleted   { get; set; }
    }
}
