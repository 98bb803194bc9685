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
        kVersionA,
        kVersionB,
        kVersionC,
        startWithLevel,
        Mickey,
        Merlin
    }
}
