/*
 * Returns at once when the internet is reachable. Otherwise it shows the retry popup and waits
 * until that popup completes the task it was given.
 */
using System.Threading;
using System.Threading.Tasks;
using Game.Components;
using Game.Online;
using Ixtarex.Engine;
using UserInterface.Components;

namespace UserInterface.Login
{
	public class InternetRequired
	{
		private static GameLocalizationComponent Localization => Root.GetGlobalComponent<GameLocalizationComponent>();

		public static async Task Handle(CancellationToken cancellationToken = default)
		{
			if (!await EasyOnlineComponent.IsInternetAvailable())
			{
				// Cancellation is checked only here, before the popup appears.
				cancellationToken.ThrowIfCancellationRequested();
				var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				PopupBuilder.ShowNoInternetRetryPopup(completion, Localization.FormatString("UI.NoInternetPlayerSaveError"));
				await completion.Task;
			}
		}
	}
}
