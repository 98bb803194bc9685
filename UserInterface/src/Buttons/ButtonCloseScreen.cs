using System;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A X button for screens, placed near the bottom of the stage.
    /// </summary>
    public class ButtonCloseScreen : UserInterface.Components.UIButton
    {
        public ButtonCloseScreen() : base()
        {
            TouchEndAudio = "sfx_ui_back";

            AddedToStage += ButtonCloseScreen_AddedToStage;
        }

        private void ButtonCloseScreen_AddedToStage(object sender, EventArgs e)
        {
            // Puts the button half its height above the stage bottom, minus a 16-pixel margin,
            // converted from stage coordinates into the parent's space; only Y is changed.
            var bottomCenter = Parent.GlobalToLocal(new Vector2(0, (Stage.LocalViewport.Height - Height / 2) * Stage.ScaleY - 16));
            Y = bottomCenter.Y;
        }
    }
}
