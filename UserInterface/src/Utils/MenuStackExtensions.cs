/*
 * Turns MenuStack.StackChanged into an observable of its MenuEventArgs; the handler is attached
 * for each subscription and detached when that subscription is disposed.
 */
using System;
using System.Reactive.Linq;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Utils
{
    public static class MenuStackExtensions
    {
        public static IObservable<MenuEventArgs> WhenChanged(this MenuStack menuStack)
        {
            return Observable.FromEventPattern<MenuStackEventHandler, MenuEventArgs>(
                    handler => menuStack.StackChanged += handler,
                    handler => menuStack.StackChanged -= handler)
                .Select(eventPattern => eventPattern.EventArgs);
        }
    }
}
