/*
 * Loading indicator that loads its particle template once. This happens when it is added to the
 * stage while the world is running, or when Init is called directly.
 */
using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;

namespace UserInterface.MovieClips
{
    public class IconLoading : Control
	{
        private bool inited = false;

		public IconLoading()
		{
            AddedToStage += IconLoading_AddedToStage;
        }

        private void IconLoading_AddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= IconLoading_AddedToStage;
            if (Root.Instance.Stage.World.IsRunning)
            {
                Init();
            }
        }

        internal void Init()
        {
            if(!inited)
            {
                // The flag is set before the async load starts, so later calls to Init skip the
                // load.
                inited = true;
                FlashTools.LoadTemplateAsync(this, "Templates/UIParticles/fx_loading.tx").FireAndForget();
            }
        }
    }
}
