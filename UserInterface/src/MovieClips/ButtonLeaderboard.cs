/*
 * Runs a leaderboard button for a social event. It shows the player's rank, a no-connection icon,
 * a DLC-not-ready icon and the event's icon. The constructor subscribes to connection changes, DLC
 * mounts and level-finish answers, and keeps each subscription in the inherited disposables.
 * UpdateStatus refreshes all of these, and GetRank reads the rank from LeaderboardComponent.
 * PlayUpdateScoreAnimation keeps the previous rank so that OldScore can report a change.
 */
using Game;
using Game.Leaderboard;
using Game.Online;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Logs;
using Ixtarex.Util;
using UserInterface.Screens;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class ButtonLeaderboard : SocialEventButton<TriggerPowerUpLeaderboardEvent>
	{
		public MovieClip bg;

		public MovieClip hitzone;

		public MovieClip iconContainer;

		public MovieClip render;

		public MovieClip iconNoConnection;

		public MovieClip iconDLC;

		public IconLeaderboardScore score;

		/// <summary>
		/// Holds the rank from before the last animated update. UpdateScore and ClearOldScore reset
		/// it to null.
		/// </summary>
		int? oldScore;

		int currentScore;

		[Debug("UI")]
		public static void ShowLeaderboardScoreAnimation()
		{
			// Pops the top menu, then animates the main menu's leaderboard button if it has one.
			Root.Instance.MenuStack.Pop();
			var mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
			mainMenu.btnLeaderboard?.ShowScoreAnimation().FireAndForgetTask();
		}

		/// <summary>
		/// Returns a rank only when it changed and is not zero. Old 7 with current 5 gives 7, old 5
		/// with current 5 gives null, and old 0 gives null.
		/// </summary>
		public int? OldScore => oldScore == currentScore || oldScore == 0 ? null : oldScore;

		EasyOnlineComponent EasyOnline => Root.GetGlobalComponent<EasyOnlineComponent>();

		LevelFinishSender LevelFinishSender => Root.GetGlobalComponent<LevelFinishSender>();

		public ButtonLeaderboard()
		{
			score.Visible = false;

			disposables.Add(EasyOnline.WhenConnectionStatusChanged.Subscribe(_ => UpdateStatus()));
			disposables.Add(DlcManager.Instance.WhenDlcMounted.Subscribe(UpdateDLCStatus));

			var startLevelReset = LevelFinishSender.LevelFinishAnswered
				.Where(a => !a)
				.Subscribe(_ => ClearGainedScore());
			disposables.Add(startLevelReset);
		}

		public override async Task<bool> ShowScoreAnimation()
		{
			var result = await base.ShowScoreAnimation();
			// Starts the rank update after the base animation finishes, without awaiting it, so
			// the result returns before the update completes.
			PlayUpdateScoreAnimation().FireAndForgetTask();
			return result;
		}

		async Task UpdateScore()
		{
			if (EasyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
			{
				oldScore = null;
				currentScore = await GetRank();
				score.SetScore(currentScore.ToString());
				score.Visible = true;
			}
			else
			{
				score.Visible = false;
			}
		}

		public async Task PlayUpdateScoreAnimation()
		{
			oldScore = currentScore;
			currentScore = await GetRank();
			score.ShowUpdateScoreAnimation(currentScore.ToString());
		}

		public void ClearOldScore()
		{
			oldScore = null;
		}

		async Task<int> GetRank()
		{
			var leaderboard = Root.GetGlobalComponent<LeaderboardComponent>();
			var leaderboardData = await leaderboard.GetLeaderboardData(Event.Rewarding.LeaderboardName, Event.Rewarding.LeaderboardOrder, forceQuery: false);
			// Checks cancellation after the await, so a query that finishes after the token is
			// cancelled throws instead of returning a rank.
			CancellationToken.ThrowIfCancellationRequested();
			return leaderboardData.ClientData.Rank;
		}

		protected override void UpdateStatus()
		{
			if (Event != null)
			{
				// Must run before UpdateDLCStatus, which reads iconNoConnection.Visible.
				UpdateConnectionStatus(EasyOnline.ConnectionStatus);
				UpdateDLCStatus();
				UpdateIcon();
				UpdateScore().FireAndForgetTask();
			}
		}

		void UpdateConnectionStatus(EasyOnlineComponent.EConnectionStatus connectionStatus)
		{
			iconNoConnection.Visible = connectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE;
		}

		void UpdateDLCStatus(string dlcName = "")
		{
			// Events that are not IDownloadableContent count as ready. The dlcName passed by the
			// mount notification is ignored.
			var downloadableContentState = Event is IDownloadableContent downloadableContentEvent
				? DownloadableContent.IsContentReady(downloadableContentEvent)
				: true;

			iconDLC.Visible = !iconNoConnection.Visible && !downloadableContentState;
		}

		async void UpdateIcon()
		{
			try
			{
				await FlashTools.LoadIrisAssetAsync(Event.IconName.AssetPath, iconContainer, CancellationToken);

				// Removes every child after index 0.
				while (iconContainer.NumChildren > 1)
				{
					iconContainer.RemoveChildAt(1);
				}

				var icon = iconContainer.EnumerateAllChildren<Bitmap>().FirstOrDefault();
				if (icon != null)
				{
					// Centres the bitmap on the container's origin; a width of 64 gives X = -32.
					icon.X = -icon.Width / 2f;
					icon.Y = -icon.Height / 2f;
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		void ClearGainedScore()
		{
			if (Event != null)
			{
				Event.Scoring.SetScore(Event.Scoring.Score, calculateChange: true);
			}
		}
	}
}
