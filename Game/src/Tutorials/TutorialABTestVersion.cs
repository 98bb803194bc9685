/*
 * Tutorial test variants; kVersionA, kVersionB and kVersionC alias A, B and ALT (6), so
 * startWithLevel continues at 7.
 */
namespace Game.Tutorials
{
    public enum TutorialABTestVersion
    {
        Default,
        DEFAULT,
        original,
        control,
        A,
        B,
        ALT,
        kVersionA = A,
        kVersionB = B,
        kVersionC = ALT,
        startWithLevel,
        Mickey,
        Merlin
    }
}
