/*
 * Confirmation screen for leaving the whole application. When it is added to the stage, it hides
 * the top bar, sets a darkening background, centres itself and fills in a localized title,
 * description and button labels. Quit saves all player data, calls OnPause on the CaptainPlanet
 * system, schedules local notifications and then calls PlatformInfo.Exit. Resume, which the back
 * key also triggers, only pops this menu.
 */
using Game.Characters;
using Game.Characters.Animators;
using Game.Components;
using Game.Components.Notifications;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using UserInterface.Components;

namespace UserInterface.Screens
{
	public class QuitGame : UIMenu
	{
		public TemplateBg bg;

		public MovieClip bgPanel;

		public Textfield textTitle;

		public Textfield textDesc;

		public UIButton btnQuit;

		public UIButton btnResume;

		public override InteractiveObject BackKeyHandler => btnResume;

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			UserInterface.MovieClips.Topbar.Instance.Hide(true);
			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
			Anchor(HorizontalAnchor.CENTER);
			// The offset is half the viewport height minus bgPanel.Y; for example, a viewport 1920
			// pixels high with bgPanel.Y at 300 gives 660.
			FlashTools.VerticalCenterScreen(this, Root.Instance.LocalViewport.Height / 2f - bgPanel.Y);
			textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.ExitConfirmationTitle");
			textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.ExitConfirmationDesc");
			btnQuit.LabelID = "UI.Quit";
			btnResume.LabelID = "UI.Resume";
			btnQuit.TouchEndAudio = "sfx_ui_select";
			btnResume.TouchEndAudio = "sfx_ui_back";
			Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
			btnQuit.TouchTap += delegate
			{
				Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
				GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().OnPause();
				Root.GetGlobalComponent<NotificationController>().ScheduleLocalNotifications();
				PlatformInfo.Exit();
			};
			btnResume.TouchTap += delegate
			{
				Root.Instance.MenuStack.Pop();
			};
		}
	}
}
