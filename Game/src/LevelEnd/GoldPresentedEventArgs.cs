/*
 * Currency-change event data plus a settable task for the gold's presentation.
 */
using System.Threading.Tasks;
using Game.Components;
using Game.Scripts.Events;

namespace Game.LevelEnd
{
    public class GoldPresentedEventArgs : CurrencyChangedEventArgs
    {
        public Task PresentationTask { get; set; }
    }
}
