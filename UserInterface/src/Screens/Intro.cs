/*
 * Plays the intro video on a black full-screen backdrop, scaled to fit the viewport, with a hint
 * label showing how to skip it. A tap, or a PAUSE status from the video, ends the intro through
 * IntroEnd, which unhooks every handler that was hooked when the screen was added and removes the
 * screen from the menu stack. Removal from the stack raises Pop for listeners. While the intro
 * runs, app focus changes pause and resume both the video and audio rendering, and the skip hint
 * stays hidden until the main menu map has been created.
 */
using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;
using UserInterface.MovieClips;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components.CampaignMap;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Game.Scripts.Events;
using Ixtarex.CaptainPlanet;
using Game.Tracking;

namespace UserInterface.Screens
{
    public class Intro : UIMenu, IFastAccess
    {
		public IntroText textIntro = null;
		public IntroTTS textSkip = null;
		Ixtarex.Engine.UI.Flash.Media.Video video = null;

		/// <summary>
		/// Raised from OnRemovedFromStack, so it fires whenever the screen leaves the stack, not
		/// only when the video ends.
		/// </summary>
		public event EventHandler Pop;

		public override void OnRemovedFromStack(Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu> actionArgs)
		{
			base.OnRemovedFromStack(actionArgs);
			Pop?.Invoke(this, EventArgs.Empty);
		}

        protected override void OnAddedToStage(object sender, EventArgs e)
        {

            // The black rectangle fills the whole viewport, so the bars around a video smaller
            // than the screen stay black.
            Graphics.BeginFill(Color32.Black);
            Graphics.DrawRect(0, 0, Stage.LocalViewport.Width, Stage.LocalViewport.Height);
            TouchTap += Intro_TouchTap;
            GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;
            GameApplication.Instance.AppFocusGained += Instance_AppFocusGained;

            textIntro.Label = string.Empty;
            textIntro.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER, 16);
            textIntro.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.BOTTOM, 16);

			var focus = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
            // The CTS label is used only on Android when the input type is touchscreen or pointer;
            // every other platform or input type gets TTS.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android &&
				(focus == InputManager.WCPInteraction.WCP_INTERACTION_TYPE_TOUCHSCREEN ||
				focus == InputManager.WCPInteraction.WCP_INTERACTION_TYPE_POINTER))
		    {
				textSkip.LabelID = "UI.CTS"; // click to skip
			}
			else
		    {
				textSkip.LabelID = "UI.TTS";
			}
			textSkip.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.RIGHT, 16);
			textSkip.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.BOTTOM, 16);
			// The hint starts hidden and SetTTSVisible reveals it once the MainMenuMapCreated
			// event fires.
			textSkip.Visible = false;

			Root.GetGlobalComponent<EventManager>().MainMenuMapCreated += SetTTSVisible;

            PlayVideo();

		}

		private void SetTTSVisible(Map map)
		{
			textSkip.Visible = true;
		}

        private void Intro_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The handler unhooks itself first, so a second tap cannot track the skip twice.
            TouchTap -= Intro_TouchTap;

			Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.INTRO_SKIPPED);

			IntroEnd();
        }

        public void PlayVideo()
        {
			PlatformInfo.KeepScreenOn(true);
			Root.GetGlobalComponent<AudioContextComponent>().Commit();

			int videoWidth = 1080;
			// The base size is portrait 16:9, so 1080 wide gives 1920 tall in integer math.
			int videoHeight = videoWidth * 16 / 9;

			// Width is fitted first and then height, each time scaling both sides by one factor,
			// so the aspect ratio is kept.
			if (Stage.LocalViewport.Width < videoWidth)
			{
				float scale = Stage.LocalViewport.Width / videoWidth;
				videoWidth = (int)(videoWidth * scale);
				videoHeight = (int)(videoHeight * scale);
			}
			if (Stage.LocalViewport.Height < videoHeight)
			{
				float scale = Stage.LocalViewport.Height / videoHeight;
				videoWidth = (int)(videoWidth * scale);
				videoHeight = (int)(videoHeight * scale);
			}

			video = new Ixtarex.Engine.UI.Flash.Media.Video(videoWidth, videoHeight);
            video.PlaybackChanged += Video_PlaybackChanged;
            video.InitializationError += Video_InitializationError;
            video.File = "Video/intro.webm";
            // Index 0 puts the video behind the text labels added earlier.
            AddChildAt(video, 0);

			// Centres the video in the viewport, leaving equal margins on both sides of each axis.
			video.X = (Stage.LocalViewport.Width - videoWidth) / 2;
			video.Y = (Stage.LocalViewport.Height - videoHeight) / 2;
        }

        private void IntroEnd()
        {
			// A null Stage means the screen is already off stage, so a later call, such as a PAUSE
			// after a tap, does nothing.
			if (Stage == null)
			{
				return;
			}

			if (video != null)
			{
				// Advancing is stopped and the handlers detached before removal, so the discarded
				// video raises no further events here.
				video.NeedsAdvance = false;
				video.PlaybackChanged -= Video_PlaybackChanged;
				video.InitializationError -= Video_InitializationError;

				RemoveChild(video);
				video = null;
			}


			GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
			GameApplication.Instance.AppFocusGained -= Instance_AppFocusGained;

			Root.GetGlobalComponent<EventManager>().MainMenuMapCreated -= SetTTSVisible;
			Root.Instance.MenuStack.Remove(this);
        }

        private void Video_InitializationError(object sender, Ixtarex.Engine.UI.Flash.Media.VideoErrorEventArgs videoEvent)
        {
        }

        private void Video_PlaybackChanged(object sender, Ixtarex.Engine.UI.Flash.Media.VideoPlaybackEventArgs videoEvent)
        {
			// A PAUSE status is treated as the end of the intro.
			if (videoEvent.Code == Ixtarex.Engine.UI.Flash.Media.VideoPlaybackEventArgs.StatusCode.PAUSE)
			{
				IntroEnd();
			}
			else if (videoEvent.Code == Ixtarex.Engine.UI.Flash.Media.VideoPlaybackEventArgs.StatusCode.START)
			{
				// The intro sound starts with the video, and Commit applies it to the audio
				// context.
				Root.Instance.AudioGlobalActor?.StartAction("m_sfx_intro_video");
				Root.GetGlobalComponent<AudioContextComponent>().Commit();
			}
        }

		private void Instance_AppFocusLost()
		{
			video?.Pause();
			Root.GetGlobalComponent<AudioContextComponent>()?.PauseAudioRendering();
		}

		private void Instance_AppFocusGained()
		{
			video?.Resume();
			Root.GetGlobalComponent<AudioContextComponent>()?.ResumeAudioRendering();
		}
    }
}
