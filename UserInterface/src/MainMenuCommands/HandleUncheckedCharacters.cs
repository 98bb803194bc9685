/*
 * Shows the new-character screen for a character story reward the player has not seen yet, one per
 * run. CanExecute looks for any CharacterData among Progression's unchecked rewards; ExecuteAsync
 * takes the first, awaits ShowNewCharacter with it, and removes it from the unchecked list only
 * after that await, so it stays pending if the screen command throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class HandleUncheckedCharacters : AsyncCommand
    {
        private readonly ShowNewCharacter showNewCharacter;

        public HandleUncheckedCharacters(ShowNewCharacter showNewCharacter)
        {
            // The injected command is required; null is rejected at construction so ExecuteAsync
            // can call it without a check.
            this.showNewCharacter = showNewCharacter ?? throw new ArgumentNullException(nameof(showNewCharacter));
        }
        
        public override bool CanExecute()
        {
            var p = Root.GetGlobalComponent<Progression>();
            return p.UncheckedStoryRewards.OfType<CharacterData>().Any();
        }

        public override async Task ExecuteAsync()
        {
            var progression = Root.GetGlobalComponent<Progression>();
            var newCharacter = progression.UncheckedStoryRewards.OfType<CharacterData>().FirstOrDefault();
            if (newCharacter != null)
            {
                var parameters = new ShowNewCharacter.Parameters {Character = newCharacter};
                await showNewCharacter.ExecuteAsync(parameters);

                progression.UncheckedStoryRewards.Remove(newCharacter);
            }
        }
    }
}
