namespace Game.Tutorials
{
    public enum TutorialABTestVersion
    {
        A,
        B,
        ALT,
        kVersionA = A,
        kVersionB = B,
        kVersionC = ALT,
        Default,
        DEFAULT,
        original,
        control,
        startWithLevel,
        Mickey,
        Merlin
    }
}
