/*
 * Renders a text label element as a text field for Label to draw. Whenever any of the element's
 * properties changes, it reapplies every field property from the element and then asks Label to
 * redraw.
 */
using Game.Labels;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Labels
{
	public class LabelTextDisplayer : LabelElementDisplayer
	{
		private readonly LabelText labelText;
		private readonly Textfield textfield;
		public override Game.Labels.LabelElement LabelElement => labelText;
		public override DisplayObject DisplayObject => textfield;

		public LabelTextDisplayer(LabelText labelText, int textureWidth, int textureHeight)
		{
			this.labelText = labelText;
			// A null text becomes empty. The field covers the whole texture and is centred both
			// ways below, so Offset shifts the text away from the texture's centre.
			textfield = new Textfield
			{
				HtmlText = labelText.Text ?? string.Empty,
				Size = new Vector2(textureWidth, textureHeight),
				Translation = CalculateTranslation(),
				FontSize = labelText.FontSize,
				TextColor32 = labelText.TextColor,
				WordWrap = false,
				AntiSpillType = AntiSpillType.PremultipliedAlpha,
				MouseEnabled = false,
				Filters = labelText.WithOutline
					? new Filter[] { new GlowFilter(labelText.OutlineColor, 6, 6, 2.0f, false) }
					: new Filter[] { }
			};

			var textFormat = textfield.TextFormat;
			textFormat.Align = TextFormatAlign.Center;
			textFormat.Valign = TextFormatVAlign.Middle;
			textfield.TextFormat = textFormat;

			labelText.PropertyChanged += LabelTextPropertyChanged;
		}

		protected override void Dispose(bool disposing)
		{
			labelText.PropertyChanged -= LabelTextPropertyChanged;
		}

		private Vector3 CalculateTranslation() => new Vector3(labelText.Offset, 0);

		/// <summary>
		/// Which property changed is not checked; all of them are reapplied.
		/// </summary>
		private void LabelTextPropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
		{
			textfield.HtmlText = labelText.Text ?? string.Empty;
			textfield.FontSize = labelText.FontSize;
			textfield.TextColor32 = labelText.TextColor;
			textfield.Translation = CalculateTranslation();
			// With an outline the text gets a glow filter in OutlineColor; without one the filter
			// list is empty, which removes any earlier outline.
			textfield.Filters = labelText.WithOutline
				? new Filter[] { new GlowFilter(labelText.OutlineColor, 6, 6, 2.0f, false) }
				: new Filter[0];
			InvokeUpdated();
		}
	}
}
