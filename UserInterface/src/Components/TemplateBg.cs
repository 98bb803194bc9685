/*
 * A sprite stretched to the local viewport once it is on stage, which holds one loaded template.
 * Setting BgTemplateName destroys the previous template, loads the new one into this sprite and
 * moves the sprite down to half the viewport height.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Components
{
	public class TemplateBg : Sprite
	{
		public GameObject gameObject { get; private set; }

		public TemplateBg()
		{
			AddedToStage += TemplateBg_AddedToStage;
		}

		private void TemplateBg_AddedToStage(object sender, EventArgs e)
		{
			Width = Root.Instance.LocalViewport.Width;
			Height = Root.Instance.LocalViewport.Height;
		}

		public string BgTemplateName
		{
			set
			{
				if (gameObject != null)
				{
					gameObject.Destroy();
				}
				this.gameObject = FlashTools.LoadTemplate(this,value);
				Y = Root.Instance.LocalViewport.Height / 2;
			}
			get => gameObject?.Name;
		}
	}
}
