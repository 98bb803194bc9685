/*
 * Shows a pop-up text that ignores the mouse, plays its timeline once and then removes itself. The
 * constructor picks the text frame and label and registers a script on the last frame. Adding it
 * to the stage centres it horizontally, starts playback and spawns a particle effect at the text's
 * world position. When the last frame is reached, it detaches and disposes itself.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine;
using Game.Scripts.Events;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
    internal class TextPopText : UserInterface.Components.UITextField
    {
    }

    internal class PopText : Ixtarex.Engine.UI.Controls.Control
    {
        public TextPopText  textPop = null;

        public PopText(string labelID, int level)
        {
            MouseEnabled = MouseChildren = false;

            this.textPop.GotoAndStop(level);
            this.textPop.LabelID = labelID;

            Anchor(VerticalAnchor.BOTTOM, -130);
            GotoAndStop(1);

            AddedToStage += PopText_AddedToStage;
            // When playback reaches the final frame, this script takes the control off its parent
            // and disposes it.
            AddFrameScript(TotalFrames - 1, RemoveThis);
        }

        private void RemoveThis(MovieClip movie)
        {
            Parent.RemoveChild(this);

            Dispose();
        }

        private void PopText_AddedToStage(object sender, EventArgs e)
        {
            // The handler unsubscribes on its first call, so adding the control to a stage again
            // does not restart playback or spawn a second effect.
            AddedToStage -= PopText_AddedToStage;

            X = Stage.LocalViewport.Width / 2;
            Play();

            Vector3 wordPos =  this.LocalToWorld(new Vector2(textPop.X, textPop.Y));
            // The null-conditional call spawns no effect when nothing has subscribed to CreateVFX.
            Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().CreateVFX?.Invoke("Templates/UIParticles/EncouragementTextAwesome.tx", wordPos, null);
        }
    }
}
