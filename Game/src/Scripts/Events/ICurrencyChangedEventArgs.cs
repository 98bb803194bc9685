/*
 * Event data naming the changed currency and the amount involved.
 */
using Game.Components;

namespace Game.Scripts.Events
{
    public interface ICurrencyChangedEventArgs
    {
        Currency Currency { get; }
        int Amount { get; }
    }
}
