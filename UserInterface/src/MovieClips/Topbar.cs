/*
 * Provides the single top bar, which holds the life, gold and star slots, and slides it between an
 * on-screen and an off-screen position. Instance builds the bar on first access, anchors it to the
 * centre and adds it to the top layer. When the bar leaves the stage, the static reference is
 * cleared, so the next access builds a new one. Show and Hide share the static Hidden flag and one
 * tween. They also switch the life slot's per-tick refresh on or off, so the countdown only runs
 * while the bar is visible.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using System;
using Game.Tutorials;
using UserInterface.Components;
using Game.Tracking;
using Game.DataTables;
using Game.Components;
using UserInterface.Screens;

namespace UserInterface.MovieClips
{
	[HasFastAccess]
	public class Topbar : Control
	{
		/// <summary>
		/// Gap below the top notch, in the same units as Y.
		/// </summary>
		public const float TopMargin = 32;
		const float animTime = 300;

		public TopbarSlotLife topbarLife;

		public TopbarSlotSC topbarSC;

		public TopbarSlotStar topbarStar;

		Tween tween;

		public static bool Hidden { get; private set; }

		private static Topbar topbar = null;
		public static Topbar Instance
		{
			get
			{
				if (topbar == null)
				{
					topbar = new Topbar();
					topbar.Anchor(HorizontalAnchor.CENTER, 0);
					Layers.TopLayer.AddChild(topbar);

					Hidden = true;
				}

				return topbar;
			}
		}

		public Topbar()
		{
			// Places the bar off screen without a tween. Because Hidden is static, this only
			// happens while Hidden is currently false.
			Hide(false);

			// Set directly because Hide returns early when Hidden is already true and would then
			// leave the life slot refreshing.
			this.topbarLife.ShouldUpdate = false;

			this.AddedToStage += Topbar_AddedToStage;
			this.RemovedFromStage += Topbar_RemovedFromStage;
		}

		private void Topbar_RemovedFromStage(object sender, EventArgs e)
		{
			// Detaches both handlers and clears the singleton, so the next Instance access creates
			// and attaches a fresh bar.
			topbar.AddedToStage -= Topbar_AddedToStage;
			topbar.RemovedFromStage -= Topbar_RemovedFromStage;
			topbar = null;
		}

		private void Topbar_AddedToStage(object sender, EventArgs e)
		{
			// Unsubscribes itself so the slot layout below runs only on the first attach.
			this.AddedToStage -= Topbar_AddedToStage;
			
			topbarLife.AnchorReference = AnchorReference.PARENT;
			topbarLife.Anchor(HorizontalAnchor.RIGHT, 16);
			topbarLife.Init(CurrencyType.Life);

			topbarSC.Anchor(HorizontalAnchor.CENTER, 0);

			float gap = 126;
			topbarStar.Anchor(HorizontalAnchor.LEFT, gap);
		}

		public void Show(bool anim = true)
		{
			if (Hidden)
			{
				Hidden = false;
				this.topbarLife.ShouldUpdate = true;
				topbarSC.Show();

				tween?.Kill(false);

				// Example: a notch size of 44 gives a target Y of 76.
				if (anim)
					tween = Tween.To(this, animTime, new { Y = Root.topNotchSize + TopMargin });
				else
					Y = Root.topNotchSize + TopMargin;
			}
		}

		public void Hide(bool anim = true)
		{
			if (!Hidden)
			{
				this.topbarLife.ShouldUpdate = false;
				Hidden = true;

				tween?.Kill(false);

				// Moves the bar a further 20% of its height above the top edge. For example, a
				// height of 100 gives a Y of -120.
				var offscreenY = -(this.Height * 1.2f);

				if (anim)
					tween = Tween.To(this, animTime, new { Y = offscreenY });
				else
					Y = offscreenY;
			}
		}
	}
}
