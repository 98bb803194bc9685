/*
 * Fills a panel by jumping to the frame named after the content type, such as "ImageAndText", and
 * setting the header label ID. It can also set localized HTML text and start loading an image into
 * the render clip.
 */
using Game;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
	public class WhatsNewContent : Control
	{
		public HeaderYellow header;
		public BgPanelLarge bgPanel;
		public Textfield textDesc;
		public MovieClip render;

		public enum ContentType
		{
			Image,
			ImageAndText,
			Text,
		}

		public void SetContent(ContentType contentType, string headerID, string textID = null, string imageFileName = null)
		{
			GotoAndStop("empty");
			GotoAndStop(contentType.ToString());

			header.LabelID = headerID;

			// Text is set only when an ID is passed and textDesc is set; otherwise the field stays
			// as it was.
			if (textID != null && textDesc != null)
			{
				textDesc.VAlign = TextFormatVAlign.MIDDLE;
				textDesc.AntiSpillType = AntiSpillType.HTML_CHARS_DISJOINT;
				textDesc.HtmlText = Root.Instance.Localization.FormatString(textID);
			}

			if (imageFileName != null && render != null)
			{
				// The load is not awaited, so SetContent returns before the image arrives.
				Ixtarex.Util.MoreAsync.FireAndForgetTask(FlashTools.LoadPhotoAsync(imageFileName, render));
			}
		}
	}
}
