/*
 * Resolves a character by id among the enabled characters in CharacterDataTable and loads its
 * display into a movie clip. Setting CharacterId runs the lookup at once and caches the result.
 * That cached CharacterData, together with Render and CancellationToken, is what
 * LoadCharacterAsync reads, so the id must be set first.
 */
using System.Linq;
using Game;
using Game.DataTables;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System.Threading;
using System.Threading.Tasks;

namespace UserInterface.Screens.DegradingWinStreakEventScreen
{
    public class CharacterLoader
    {
        CharacterData characterData;

        string characterId;

        public string CharacterId
        {
            get
            {
                return characterId;
            }

            set
            {
                characterId = value;
                // The lookup runs on every assignment. An id that has no enabled match leaves
                // characterData null.
                characterData = GetCharacterData(value);
            }
        }

        public MovieClip Render { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public async Task LoadCharacterAsync()
        {
            GameObject characterGameObject = await FlashTools.LoadCharacterAsync(Render, characterData, false, null, CancellationToken);
            characterGameObject.UseStencilTest(1);
        }

        CharacterData GetCharacterData(string characterId)
        {
            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            // FirstOrDefault returns the first enabled character with this id, or null, so
            // characters that are not enabled are never found.
            CharacterData matchingCharacter = characterDataTable.EnabledCharacters.FirstOrDefault(character => character.Id == characterId);
            return matchingCharacter;
        }
    }
}
