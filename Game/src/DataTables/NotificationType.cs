/*
 * Time and code notification kinds, with TLE and TLC variants, plus Daily.
 */
namespace Game.DataTables
{
    public enum NotificationType
    {
        Time,
        Code,
        TLETime,
        TLECode,
        Daily,
        TLCTime,
        TLCCode,
        TLCLifeBuilder,
    }
}
