/*
 * Base for commands that store a battle pass event state and show the matching event status
 * screen. Subclasses supply the state to store, the status to display and whether showing is
 * allowed. The constructor subscribes to the provider's EventEnded so that the event ending raises
 * CanExecuteChanged; Dispose removes that subscription once and ignores repeated calls.
 */
using System;
using System.Threading.Tasks;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
	public abstract class ShowBattlePassEventStateCommand : AsyncCommand, IDisposable
	{
		private bool isDisposed;

		/// <summary>
		/// Resolved on every access; the unsubscribe in Dispose only matches if it resolves the
		/// same provider that the constructor subscribed to.
		/// </summary>
		protected BattlePassDataProvider BattlePassData => Root.GetGlobalComponent<BattlePassDataProvider>();

		protected abstract EventState EventState { get; }

		protected abstract EventStatus.EventStatusStates EventStatusState { get; }

		protected abstract bool CanShowScreen { get; }

		public ShowBattlePassEventStateCommand()
		{
			AddEventEndListener();
		}

		public void Dispose()
		{
			if(!isDisposed)
			{
				RemoveEventEndListener();
				isDisposed = true;
			}
		}

		public override bool CanExecute()
		{
			return CanShowScreen;
		}

		public override Task ExecuteAsync()
		{
			// The state is stored before the status screen is created and pushed.
			BattlePassData.SetEventState(EventState);
			return ShowScreen();
		}

		private Task ShowScreen()
		{
			var screen = new EventStatus(BattlePassData, EventStatusState);
			return FlashTools.PushScreenWithBlurAsync(screen);
		}

		private void AddEventEndListener()
		{
			BattlePassData.EventEnded += OnEventEnded;
		}

		private void RemoveEventEndListener()
		{
			BattlePassData.EventEnded -= OnEventEnded;
		}

		private void OnEventEnded(object sender, EventArgs e)
		{
			RaiseCanExecuteChanged();
		}
	}
}
