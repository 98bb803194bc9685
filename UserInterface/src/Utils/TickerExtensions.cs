/*
 * Turns Ticker.Tick into an observable that emits Unit on each tick and drops the event arguments;
 * the handler is attached per subscription and removed on dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Ixtarex.Engine.UI.Animation;

namespace UserInterface.Utils
{
    public static class TickerExtensions
    {
        public static IObservable<Unit> WhenTick(this Ticker ticker)
        {
            return Observable.FromEventPattern<Ticker.TickEventHandler, EventArgs>(
                    h => ticker.Tick += h,
                    h => ticker.Tick -= h)
                .Select(x => Unit.Default);
        }
    }
}
