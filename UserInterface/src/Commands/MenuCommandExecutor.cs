/*
 * Restricts a CommandExecutor to one menu. Commands run only while the owning menu is on top of
 * the root menu stack, MainMenuLogic exists, and neither the map's cloud load nor the main menu is
 * loading. Commands wrapped in MandatoryCommand are unwrapped before they reach the base class and
 * always pass CanContinueWith. Other commands pass only when no tutorial is active or the active
 * tutorial lists them as allowed.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using System.Windows.Input;
using Root = UserInterface.Root;
using Game.Scripts;

namespace UserInterface.Commands
{
    public class MenuCommandExecutor : CommandExecutor
    {
        public MenuCommandExecutor(IEnumerable<ICommand> commands, Menu owner)
            : base(commands.Select(UnwrapMandatoryCommand))
        {
            this.owner = owner;

            // Stores the inner commands, because the base class queues and checks the unwrapped
            // commands, not the wrappers.
            this.mandatoryCommands = commands.OfType<MandatoryCommand>()
                .Select(mandatoryCommand => mandatoryCommand.DecoratedCommand)
                .ToList();
        }

        static ICommand UnwrapMandatoryCommand(ICommand command)
        {
            return (command as MandatoryCommand)?.DecoratedCommand ?? command;
        }

        protected override bool CanContinue()
        {
            var topView = Root.Instance.MenuStack;
            var isTop = topView != null && topView.Top == owner;
            if (!isTop)
            {
                return false;
            }
            else if (Root.GetGlobalComponent<MainMenuLogic>() == null)
            {
                // When MainMenuLogic is missing, a message is logged to Crashlytics and execution
                // is refused.
                var message = "Trying to execute commands while not in MainMenu.level scene. (HandleNewCharacters top crash)";
                Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.Log(message);
                return false;
            }
            else
            {
                return !Root.GetGlobalComponent<MainMenuLogic>().Map.IsCloudLoading
                    && !MainMenuLogic.IsLoading;
            }
        }

        protected override bool CanContinueWith(ICommand command)
        {
            if (mandatoryCommands.Contains(command))
            {
                return true;
            }
            else
            {
                var currentQuest = Root.Instance.TutorialManager.CurrentTutorial;
                if (currentQuest != null)
                {
                    return currentQuest.AllowedMainMenuCommands.Contains(command);
                }

                return true;
            }
        }

        readonly Menu owner;
        readonly List<ICommand> mandatoryCommands;
    }
}
