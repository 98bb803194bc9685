/*
 * Controller contract for EventMain, with stage add and remove handlers, a focus-in hook and a
 * factory for header updaters.
 */
using Ixtarex.Engine.UI.Controls;
using System;

namespace UserInterface.Screens
{
    public interface IEventMainController
    {
        EventMain EventMain { get; set; }
        void OnAddedToStage(object sender, EventArgs e);
        void OnRemovedFromStage(object sender, EventArgs e);
        /// <summary>
        /// The base callback is passed in, so an implementation decides whether and when it runs.
        /// </summary>
        void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs, Action<ViewsStackActionArgs<Menu>> baseCallback);

        UserInterface.MovieClips.IEventMainHeaderUpdater CreateHeaderUpdater();
    }
}
