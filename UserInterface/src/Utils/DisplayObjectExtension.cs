/*
 * Gives a display object a tween cancellation token that is invoked with false when the object
 * leaves the stage.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utils
{
    public static class DisplayObjectExtension
    {
        public static TweenCancellationToken CreateCancellation(this DisplayObject obj)
        {
            TweenCancellationToken token = new TweenCancellationToken();
            obj.RemovedFromStage += HandleRemove;
            return token;

            void HandleRemove(object sender, EventArgs e)
            {
                // Detaching first means the token is invoked at most once, even if the object is
                // later re-added and removed again.
                obj.RemovedFromStage -= HandleRemove;
                token.Invoke(false);
            }
        }
    }
}
