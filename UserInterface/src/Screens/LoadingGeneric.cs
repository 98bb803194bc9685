/*
 * When added to the stage, the clip stretches to the stage's viewport width, then copies its
 * horizontal scale to the vertical one so its proportions stay the same.
 */
using System;
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Screens
{
    public class LoadingGeneric : MovieClip
    {
        public LoadingGeneric()
        {
            base.AddedToStage += LoadingGeneric_AddedToStage;
        }

        private void LoadingGeneric_AddedToStage(object sender, EventArgs e)
        {
            this.Width = Stage.LocalViewport.Width;
            ScaleY = ScaleX;
        }
    }
}
