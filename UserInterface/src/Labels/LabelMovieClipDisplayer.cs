/*
 * Wraps a movie-clip label element in a clip that Label can draw, keeps its position and scale in
 * step with the element, and signals Label to redraw after any change.
 */
using Game.Labels;
using Ixtarex.Engine;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Labels
{
	public class LabelMovieClipDisplayer : LabelElementDisplayer
	{
		private readonly LabelMovieClip labelMovieClip;
		private readonly MovieClip movieClip;
		public override Game.Labels.LabelElement LabelElement => labelMovieClip;
		public override DisplayObject DisplayObject => movieClip;

		public LabelMovieClipDisplayer(LabelMovieClip labelMovieClip)
		{
			this.labelMovieClip = labelMovieClip;
			movieClip = CreateMovieClip(labelMovieClip);
			labelMovieClip.PropertyChanged += LabelMovieClipPropertyChanged;
		}

		protected override void Dispose(bool disposing)
		{
			labelMovieClip.PropertyChanged -= LabelMovieClipPropertyChanged;
			movieClip?.Dispose();
		}

		private MovieClip CreateMovieClip(LabelMovieClip labelMovieClip)
		{
			// Only IconPhoto produces a clip; any other type leaves the clip null, and Label skips
			// null objects when drawing.
			switch (labelMovieClip.MovieClipType)
			{
				case MovieClipType.IconPhoto:
					return new IconPhoto { Translation = CalculateTranslation(), Scale = CalculateScale() };
			}

			return null;
		}

		/// <summary>
		/// The element's two-component offset and scale gain a third component of 0 and 1, so the
		/// third axis is neither moved nor scaled.
		/// </summary>
		private Vector3 CalculateTranslation() => new Vector3(labelMovieClip.Offset, 0);
		private Vector3 CalculateScale() => new Vector3(labelMovieClip.Scale, 1);

		private void LabelMovieClipPropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
		{
			// The clip is null for unsupported types, so there is nothing to reapply for those.
			if (movieClip != null)
			{
				movieClip.Translation = CalculateTranslation();
				movieClip.Scale = CalculateScale();
			}
			InvokeUpdated();
		}
	}
}
