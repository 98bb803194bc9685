/*
 * Command kinds a gift may carry; Unknown is zero, the default for unset values.
 */
namespace Game.SaveData
{
    public enum TunaGiftCommand
    {
        Unknown,
        Item,
        Hard,
        Soft,
        Ap,
        Hearts,
        GiftLM,
        Add,
        Reset,
        SetLevel,
        ResetProgress,
        ResetAgeGate
    }
}
