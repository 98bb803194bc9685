/*
 * Plays a short quest-progress banner for the character last played from the main menu, provided
 * that character has an ongoing quest. The banner is set up for that character, and the character
 * is then cleared from the menu so CanExecute returns false until a new one is set. A three-step
 * tween sequence slides the banner up, shrinks it toward the task list button and fades it out.
 * Afterwards its X, scale and alpha are restored and it is hidden, ready for the next run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Commands;
using UserInterface.MovieClips;
using UserInterface.Utils;

namespace UserInterface.MainMenuCommands
{
    public class ShowQuestProgressCommand : AsyncCommand
    {
        private readonly Screens.MainMenu mainMenu;

        public ShowQuestProgressCommand(Screens.MainMenu mainMenu)
        {
            this.mainMenu = mainMenu;
        }

        public override bool CanExecute()
        {
            var lastPlayedCharacter = mainMenu.lastPlayedCharacter;
            if (lastPlayedCharacter != null && Root.GetGlobalComponent<Game.Components.QuestManager>().OngoingQuests
                .Any())
            {
                var questManager = Root.GetGlobalComponent<Game.Components.QuestManager>();
                var questsDataTable = Root.GetGlobalComponent<QuestsDataTable>();

                // The lookup is by character id; a missing entry leaves q null, so the command
                // runs only when this particular character has a quest.
                questManager.OngoingQuests.TryGetValue(lastPlayedCharacter.Id, out var q);
                return q != null;
            }

            return false;
        }

        public override async Task ExecuteAsync()
        {
            mainMenu.questProgress.InitWithCharacter(mainMenu.lastPlayedCharacter);
            mainMenu.lastPlayedCharacter = null;

            mainMenu.questProgress.Visible = true;
            // The pivot is set at 20% of the width and half the height, and the later ScaleX tween
            // shrinks the banner about this point.
            mainMenu.questProgress.Pivot = new Vector2(mainMenu.questProgress.Width * 0.2f,
                mainMenu.questProgress.Height * 0.5f);
            var tweens = new TweenSequence();
            // Slides the banner from just below the viewport to 16 units above its bottom edge
            // over 500 ms. For example, with a 1080-high viewport and a 100-high banner, Y goes
            // from 1180 to 964.
            tweens.Add(new Tween(mainMenu.questProgress, 500, new TweenProperties(null, 0, Quadratic.EaseOut))
                { ToValues = new { Y = Root.Instance.LocalViewport.Height - mainMenu.questProgress.Height - 16 },
                    FromValues = new { Y = Root.Instance.LocalViewport.Height + mainMenu.questProgress.Height } });
            // Moves from the shop button's X to half a task-list-button width left of that
            // button's X, while shrinking horizontally to a quarter.
            tweens.Add(new Tween(mainMenu.questProgress, 200, new TweenProperties(null, 1200, Quadratic.EaseOut))
                { ToValues = new { X = mainMenu.btnTaskList.X - mainMenu.btnTaskList.Width / 2, ScaleX = .25f },
                    FromValues = new { X = mainMenu.btnShop.X, ScaleX = 1f } });
            tweens.Add(new Tween(mainMenu.questProgress, 100, new TweenProperties(new { Alpha = 0f }, 1300, Quadratic.EaseOut))
            {
                FromValues = new { Alpha = 1f }
            });
            tweens.Play();
            // Waiting for completion or cancellation means the reset below runs even when the
            // sequence is cancelled.
            await tweens.WhenCompleteOrCancelled();
            // Restores the values the tweens changed, so the banner starts from the same place
            // next time; Y needs no reset because the first tween sets its start value on each
            // run.
            mainMenu.questProgress.X = mainMenu.btnShop.X;

            mainMenu.questProgress.ScaleX = 1;
            mainMenu.questProgress.Alpha = 1;
            mainMenu.questProgress.Visible = false;
        }
    }
}
