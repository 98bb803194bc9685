/*
 * What happens to a cluster element at the end; None is zero, the default.
 */
namespace Game.Scripts.TapLogic
{
    public enum EndingAction
    {
        None,
        Collect,
        Replace,
        CollectAndReplaceThenCollect,
        Remove,
        Discard
    }
}
