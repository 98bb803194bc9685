/*
 * Renders a label target's elements into one bitmap that is bound as the target's texture. The
 * constructor builds a displayer for each supported element and subscribes to the target and to
 * each displayer, and a change from any of them schedules a full redraw. Texture binding, drawing
 * and displayer disposal all run as work posted to the world context rather than inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Labels;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace UserInterface.Labels
{
	public class Label : IDisposable
	{
		public LabelTarget LabelTarget { get; }

		private readonly List<LabelElementDisplayer> displayers = new List<LabelElementDisplayer>();
		private readonly BitmapData bitmapData;

		public Label(LabelTarget labelTarget)
		{
			this.LabelTarget = labelTarget;
			bitmapData = new BitmapData(LabelTarget.TextureWidth, LabelTarget.TextureHeight, true);
			bitmapData.Clear();
			UpdateTexture();

			LabelTarget.PropertyChanged += LabelTargetPropertyChanged;
			// Elements with no matching displayer type come back null from CreateDisplayer and are
			// dropped here, so they are never drawn.
			displayers = LabelTarget.GetComponents<LabelElement>()
				.Where(labelElement => labelElement != null)
				.Select(CreateDisplayer)
				.Where(displayer => displayer != null).ToList();
			displayers.ForEach(displayer => displayer.OnUpdated += DisplayerUpdated);

			Update();
		}

		private void DisplayerUpdated(object sender, EventArgs args) => Update();

		private void UpdateTexture()
		{
			GameApplication.Instance.World.Context.Post(() =>
			{
				if (LabelTarget.Active)
				{
					LabelTarget.TextureParameter?.SetValueTexture(bitmapData.TextureHandle);
				}
			} );
		}

		private void LabelTargetPropertyChanged(Component sender, string propertyName)
		{
			// Only a new texture parameter matters here: the bitmap is rebound to it and redrawn,
			// and other property changes are ignored.
			if (propertyName == nameof(LabelTarget.TextureParameter))
			{
				UpdateTexture();
				Update();
			}
		}

		private LabelElementDisplayer CreateDisplayer(LabelElement labelElement)
		{
			switch (labelElement)
			{
				case LabelText labelText:
					return new LabelTextDisplayer(labelText, bitmapData.Width, bitmapData.Height);
				case LabelTile labelTile:
					return new LabelTileDisplayer(labelTile);
				case LabelMovieClip labelMovieClip:
					return new LabelMovieClipDisplayer(labelMovieClip);
			}

			return null;
		}

		private void Update()
		{
			GameApplication.Instance.World.Context.Post(() =>
			{
				// The bitmap is cleared before drawing, so an inactive target ends up blank.
				// Elements are drawn in list order, each over the ones before it.
				bitmapData.Clear();
				if (LabelTarget.Active)
				{
					displayers
						.Where(displayer => displayer.LabelElement.Active)
						.Select(displayer => displayer.DisplayObject)
						.ForEach(DrawElement);
				}
			} );
		}

		private void DrawElement(DisplayObject displayObject)
		{
			if (displayObject != null)
			{
				bitmapData.Draw(displayObject, displayObject.Matrix);
			}
		}

		public void Dispose()
		{
			LabelTarget.PropertyChanged -= LabelTargetPropertyChanged;
			displayers.ForEach(displayer =>
			{
				displayer.OnUpdated -= DisplayerUpdated;
				GameApplication.Instance.World.Context.Post(() =>
				{
					displayer.Dispose();
				} );
			});
			displayers.Clear();
		}
	}
}
