/*
 * Offers the lottery wheel from the main menu and keeps its executability current. Availability is
 * cached in a flag that UpdateState recomputes at construction, on main-menu entry, on connection
 * changes and on IV_Lottery video availability changes. It needs the lottery giver to be available
 * for the completed level count, an ONLINE connection and an available IV_Lottery video, and
 * CanExecuteChanged is raised only when the flag flips. Dispose unhooks the three subscriptions.
 */
using System;
using System.Threading.Tasks;
using Game.Ads;
using Game.Components;
using Game.Levels;
using Game.Lottery;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tracking;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
	public class ShowLotteryScreenCommand : AsyncCommand, IDisposable
	{
		private readonly MainMenu mainMenu;

		private bool canExecute;

		private bool disposed;

		private LotteryRewardGiver LotteryManager => Root.GetGlobalComponent<LotteryRewardGiver>();

		/// <summary>
		/// These three are captured once at construction so that Dispose unsubscribes from the same
		/// instances; the other components are looked up on every access.
		/// </summary>
		private GameAdsManager AdsManager { get; } = Root.GetGlobalComponent<GameAdsManager>();

		private EasyOnlineComponent EasyOnline { get; } = Root.GetGlobalComponent<EasyOnlineComponent>();

		private EncryptableLocalStorageComponent LocalStorage => Root.GetGlobalComponent<EncryptableLocalStorageComponent>();

		private Game.Scripts.Events.EventManager EventManager { get; } = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();

		private TimeManager TimeManager => Root.GetGlobalComponent<TimeManager>();

		private LevelManager LevelManager => Root.GetGlobalComponent<LevelManager>();

		public ShowLotteryScreenCommand(MainMenu mainMenu)
		{
			this.mainMenu = mainMenu;
			AdsManager.OnVideoAvailabilityChanged += VideoAvailabilityChanged;
			EasyOnline.OnConnectionStatusChanged += ConnectionStatusChanged;
			EventManager.OnEnterMainMenu += EnterMainMenu;
			UpdateState();
		}

		public void Dispose()
		{
			if(!disposed)
			{
				AdsManager.OnVideoAvailabilityChanged -= VideoAvailabilityChanged;
				EasyOnline.OnConnectionStatusChanged -= ConnectionStatusChanged;
				EventManager.OnEnterMainMenu -= EnterMainMenu;
				disposed = true;
			}
		}

		public override bool CanExecute()
		{
			return canExecute;
		}

		public override async Task ExecuteAsync()
		{
			// The stored time is refreshed only when at least a day has passed, so a second tap
			// the same day keeps the earlier timestamp.
			if(CanShowIconNotification())
			{
				LocalStorage.LotteryWheelNotificationShowTime = TimeManager.GetTimeStamp().ToString();
			}

			Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.LOTTERY_WHEEL_TAPPED);

			await mainMenu.HideUIElements(true);
			
			var lotteryWheel = new LotteryWheel();
			await FlashTools.PushScreenWithBlurAsync(lotteryWheel);
			// The map is hidden after the wheel push completes; a missing logic component or map
			// is skipped.
			Root.GetGlobalComponent<MainMenuLogic>()?.Map?.Hide();
		}

		private void EnterMainMenu(EnterMainMenuEventArgs args)
		{
			UpdateState();
		}

		private void UpdateState()
		{
			var newCanExecute = false;
			// A missing LotteryManager keeps the command disabled.
			if(LotteryManager != null && LotteryManager.IsAvailable(LevelManager.LevelsCompleted) && EasyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE && AdsManager.IsVideoAvailable("IV_Lottery"))
			{
				newCanExecute = true;
			}

			if(canExecute != newCanExecute)
			{
				canExecute = newCanExecute;
				RaiseCanExecuteChanged();
			}
		}

		public bool CanShowIconNotification()
		{
			// If parsing fails, the default DateTimeOffset is used as the show time.
			DateTimeOffset.TryParse(LocalStorage.LotteryWheelNotificationShowTime, out var notificationShowTime);
			// Only whole days count: 23 hours elapsed gives Days 0 and false, 25 hours gives 1 and
			// true.
			return TimeManager.GetElapsedTime(notificationShowTime).Days >= 1;
		}

		private void VideoAvailabilityChanged(object sender, VideoAvailabilityChangedEventArgs args)
		{
			// Changes for other ad sections are ignored.
			if(args.Section == "IV_Lottery")
			{
				UpdateState();
			}
		}

		private void ConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus status)
		{
			UpdateState();
		}
	}
}
