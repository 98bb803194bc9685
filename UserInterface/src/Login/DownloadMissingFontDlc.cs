/*
 * Makes sure the font DLC that a language needs is installed, and shows a download screen when
 * that install has not started or is paused. The result tells the caller whether the fonts can be
 * used. The parameterless overload also switches to the required language on success and then
 * clears that requirement.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.DLC;
using Game.Utils;
using UserInterface.Components;
using UserInterface.Screens;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Manhattan;

namespace UserInterface.Login
{
	public class DownloadMissingFontDlc
	{
		private static GameLocalizationComponent Localization => Root.GetGlobalComponent<GameLocalizationComponent>();

		public static async Task<bool> Handle(CancellationToken cancellationToken)
		{
			var available = await Handle(Localization.RequiredLanguage, cancellationToken);
			if (available)
			{
				await Localization.SetLanguageAsync(Localization.RequiredLanguage, true, cancellationToken);
				Localization.ClearRequiredLanguage();
			}

			return available;
		}

		public static async Task<bool> Handle(LanguageInfo requiredLanguage, CancellationToken cancellationToken)
		{
			var available = false;
			var missingFontDlc = Localization.GetMissingFontDlc(requiredLanguage);
			// A null or empty DLC name means no font is missing, so the language counts as
			// available at once.
			if (!string.IsNullOrEmpty(missingFontDlc))
			{
				// The download path needs a connection, so this first waits on the no-internet
				// popup if necessary.
				await InternetRequired.Handle(cancellationToken);
				try
				{
					await DlcManager.Instance.TocAvailable.WithCancellation(cancellationToken);
					var installation = DlcManager.Instance.GetOrAddInstallation(missingFontDlc);
					if (!installation.IsActive || installation.IsPaused)
					{
						await ShowDownloadContent(installation, requiredLanguage.LanguageCode).WithCancellation(cancellationToken);
					}

					// After the screen closes, a mounted DLC or a succeeded install counts as
					// available, and an install still running is awaited. A stopped or paused
					// install yields false, as does a DlcException.
					if (DlcManager.Instance.IsDlcMounted(missingFontDlc) || installation.Result.IsSucceeded)
					{
						available = true;
					}
					else if (installation.IsActive && !installation.IsPaused)
					{
						await installation.WhenInstalled(cancellationToken);
						available = true;
					}
					else
					{
						// available false
					}
				}
				catch (DlcManager.DlcException)
				{
					//available false
				}
			}
			else
			{
				available = true;
			}

			return available;
		}

		private static async Task ShowDownloadContent(Installation installation, string lang)
		{
			var downloadContentScreen = new FontDownload(installation, lang);
			await FlashTools.PushScreenWithBlurAsync(downloadContentScreen);
			await downloadContentScreen.WhenRemovedFromStage();
		}
	}
}
