/*
 * Lets a text field scroll inside a fixed window by moving the text field itself behind a mask,
 * using touch drags and the mouse wheel. The constructor builds a mask and a transparent hit area
 * from the text field's bounds and adds both to its parent. It then narrows the text by 16 and
 * places a scroll bar at the hit area's right edge. Drags and wheel input both shift tf.Y, clamp
 * it and update the scroll bar. When the text field leaves the stage, every handler is detached
 * and the created objects are disposed.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;


namespace UserInterface.Components
{
	public class ScrollableTextfield
	{
		public Sprite mask;
		public MovieClip hitArea;
		public Textfield tf;
		public UIScrollBar scrollBar;
		public Mouse Mouse { get { return mouse; } }
		protected Mouse mouse = GameApplication.Instance.GetSystem<InputManager>().Mouse;

		/// <summary>
		/// Last touch position on the stage, so each move applies only the offset since the
		/// previous event.
		/// </summary>
		Vector2 TextfieldScrollPosition;
		bool verticalCenteredIfSmaller = true;
		

		public ScrollableTextfield(Textfield textfield, bool VerticalCenteredIfSmaller = true)
		{
			tf = textfield;
			verticalCenteredIfSmaller = VerticalCenteredIfSmaller;

			// Bounds are read before the width is reduced, so the mask and hit area also cover the
			// scroll bar's column.
			Rectangle tfBounds = tf.GetBounds(tf);

			mask = new Sprite();
			mask.Name = "scrollMask";
			mask.Graphics.BeginFill(Color32.Black);
			mask.Graphics.DrawRect(tfBounds);
			mask.X = tf.X;
			mask.Y = tf.Y;

			hitArea = new MovieClip();
			hitArea.Name = "hitArea";
			hitArea.Graphics.BeginFill(Color32.Black.WithA(0));
			hitArea.Graphics.DrawRect(tfBounds);
			hitArea.X = tf.X;
			hitArea.Y = tf.Y;

			tf.Parent.AddChild(mask);
			tf.Parent.AddChild(hitArea);

			tf.Mask = mask;
			hitArea.TouchBegin += TextfieldScrollBegin;

			tf.Width -= 16;//to make space for the scrollbar

			tf.RemovedFromStage += RemovedFromStage;

			// The scroll bar is a child of the hit area, so hitArea.Width puts it at the right
			// edge of the window.
			scrollBar = new UIScrollBar(hitArea);
			scrollBar.Name = "scrollBar";
			hitArea.AddChild(scrollBar);
			scrollBar.X = hitArea.Width;
			// Run once here so the starting text sets the scroll bar's visibility and the
			// alignment before any change event fires.
			Tf_TextChanged(null, null);

			tf.TextChanged += Tf_TextChanged;
			Mouse.InputReceived += MouseScroll;	
		}

		private void Tf_TextChanged(object sender, EventArgs args)
		{
			if (tf.TextHeight > hitArea.Height)
			{
				scrollBar.Visible = true;
				tf.VAlign = TextFormatVAlign.TOP;
				// Sizes are passed as fractions: a 100-high window over 400 of text gives 0.25,
				// and with hitArea.Y 0 and tf.Y -150 the position is 150 / 300 = 0.5.
				scrollBar.UpdateManually((hitArea.Height / tf.TextHeight), (hitArea.Y - tf.Y) / (tf.TextHeight - hitArea.Height), true);
			}
			else
			{
				scrollBar.Visible = false;
				if (verticalCenteredIfSmaller)
				{
					tf.VAlign = TextFormatVAlign.CENTER;
				}
			}
		}

		void RemovedFromStage(object sender, EventArgs e)
		{
			tf.Mask = null;
			hitArea.TouchBegin -= TextfieldScrollBegin;
			tf.RemovedFromStage -= RemovedFromStage;
			Root.Instance.Stage.TouchMove -= TextfieldScrollMove;
			Root.Instance.Stage.TouchEnd -= TextfieldScrollEnd;
			Mouse.InputReceived -= MouseScroll;
			scrollBar.Parent?.RemoveChild(scrollBar);
			mask.Dispose();
			hitArea.Dispose();
			scrollBar.Dispose();
		}

		void TextfieldScrollBegin(object sender, TouchEventArgs touchEvent)
		{
			// Move and end are taken from the stage, so a drag keeps working once the finger
			// leaves the hit area.
			Root.Instance.Stage.TouchMove += TextfieldScrollMove;
			Root.Instance.Stage.TouchEnd += TextfieldScrollEnd;
			TextfieldScrollPosition = touchEvent.StagePos;
		}

		void TextfieldScrollEnd(object sender, TouchEventArgs touchEvent)
		{
			Root.Instance.Stage.TouchMove -= TextfieldScrollMove;
			Root.Instance.Stage.TouchEnd -= TextfieldScrollEnd;
		}

		void TextfieldScrollMove(object sender, TouchEventArgs touchEvent)
		{
			float diff = touchEvent.StagePos.Y - TextfieldScrollPosition.Y;
			tf.Y += diff;
			// Keeps the text's top at or above the window top and its bottom at or below the
			// window bottom: with hitArea.Y 0, height 100 and text 400, tf.Y stays within -300..0.
			tf.Y = GameMath.Clamp(tf.Y, (hitArea.Y - tf.TextHeight) + hitArea.Height, hitArea.Y);
			TextfieldScrollPosition = touchEvent.StagePos;
			scrollBar.UpdateManually((hitArea.Height / tf.TextHeight), (hitArea.Y - tf.Y) / (tf.TextHeight - hitArea.Height));
		}

		void MouseScroll(object sender, EventArgs e)
		{
			if (Mouse != null && Mouse.Wheel != 0)
			{
				// Each wheel event moves the text by at most 50 in either direction.
				var deltaY = GameMath.Clamp(Mouse.Wheel, -50, 50);
				tf.Y += deltaY;
				tf.Y = GameMath.Clamp(tf.Y, (hitArea.Y - tf.TextHeight) + hitArea.Height, hitArea.Y);
				scrollBar.UpdateManually((hitArea.Height / tf.TextHeight), (hitArea.Y - tf.Y) / (tf.TextHeight - hitArea.Height));
			}
		}

		/// <summary>
		/// Uses the mask's height, which keeps the original bounds of the window.
		/// </summary>
		public bool IsScrollable => tf.TextHeight > mask.Height;
	}
}
