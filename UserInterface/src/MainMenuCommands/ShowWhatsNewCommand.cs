/*
 * Shows the what's-new popup when the config enables it and the game's major.minor version is
 * newer than the one last recorded in the save data, or when a debug flag forces it. Executing
 * clears the forced flag, records the current version, sends a message about it and pushes the
 * screen.
 */
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.SaveData;
using UserInterface.Commands;
using UserInterface.Screens;
using VersionExtension = Game.Utils.VersionExtension;
using Game.Utils;

namespace UserInterface.MainMenuCommands
{
    public class ShowWhatsNewCommand : AsyncCommand
    {
        [Debug("Popup")]
        public static bool IsShowWhatsNewScreenForced { get; set; }

        /// <summary>
        /// Debug entry that pushes the screen directly, without recording the version or changing
        /// the forced flag.
        /// </summary>
        [Debug("Popup")]
        public static void ShowWhatsNewScreen() => PushWhatsNewScreenWithBlurAsync();

        private PlayerSaveData PlayerSaveData => Root.GetGlobalComponent<PlayerSave>().SaveData;
        private string LastVersion => PlayerSaveData.WhatsNewLastVersion;
        private bool IsEnabled => Root.GetGlobalComponent<ConfigDataTable>().Config.EnableWhatsNewPopup;

        public override bool CanExecute() => IsShowWhatsNewScreenForced || (IsEnabled && IsNewGameVersion());

        public override Task ExecuteAsync()
        {
            IsShowWhatsNewScreenForced = false;
            SaveCurrentVersion();
            return PushWhatsNewScreenWithBlurAsync();
        }

        private static Task PushWhatsNewScreenWithBlurAsync()
        {
            var whatsNewScreen = new WhatsNew();
            return whatsNewScreen.PushScreenWithBlurAsync();
        }

        private void SaveCurrentVersion()
        {
            PlayerSaveData.WhatsNewLastVersion = VersionExtension.GameVersion;
            TypedNetworkMessage<object>.Send(ENetworkMessageType.WhatsNewLastShownVersion, 0, 0u);
        }

        private bool IsNewGameVersion()
        {
            // Only the first two version components take part, so a last version of 1.4 against a
            // current 1.4.3 shows nothing, while 1.5 shows the popup.
            const int precision = 2; // major/minor
            var last = VersionExtension.ParseGameVersion(LastVersion, precision);
            var current = VersionExtension.Version(precision);
            var isBefore = last.IsBefore(current);
            return isBefore;
        }
    }
}
