/*
 * Wraps an animator's EventHandlers event as an observable stream of event args. A second helper
 * narrows that stream to "clipEnd" events.
 */
namespace Game.Utils
{
    using System;
    using System.Reactive.Linq;
    using Ixtarex.Engine;

    public static class BaseAnimatorComponentExtensions
    {
        public static IObservable<AnimatorEventArgs> WhenEvent(this BaseAnimatorComponent component)
        {
            // Each subscription adds its own handler to EventHandlers, and disposing the
            // subscription removes that handler again.
            return Observable
                .FromEventPattern<AnimatorEventHandler, AnimatorEventArgs>(
                    h => component.EventHandlers += h,
                    h => component.EventHandlers -= h)
                .Select(x => x.EventArgs);
        }

        public static IObservable<AnimatorEventArgs> WhenClipEnd(this BaseAnimatorComponent component)
        {
            // Only events named exactly "clipEnd" pass, which is the same name VFXPool waits for.
            return component
                .WhenEvent()
                .Where(a => a.Name == "clipEnd");
        }
    }
}
