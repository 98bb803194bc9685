/*
 * Shows a collection event's progress panel with a localized title and amount, an optional
 * double-score icon, a character forced into a sad pose and a collectible item image. The
 * constructor stores the ids and sets the texts, then loads visuals at once if the panel is
 * already on the stage, or waits for the first AddedToStage otherwise. RefreshRender looks the
 * character up in the character data table and starts an asynchronous load cancellable through the
 * panel's token source. It also loads the item into its clip when an item id was given.
 */
using Game.Characters.Animators;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UserInterface.MovieClips
{
    public class CollectionEventProgressPanel : EventProgressPanel
    {
        CancellationTokenSource cts;
        string characterId;
        string itemId;
        public MovieClip item;
        public MovieClip cross;
        public MovieClip iconDoubleScore;
        public Textfield textAmount;

        public CollectionEventProgressPanel(string CharacterId, string Title, string CollectibleItemId, int CollectibleAmount, bool IsMultiplierActive) 
        {
            cts = new CancellationTokenSource();

            // A null or empty character id falls back to "C_Merlin", so the lookup in
            // RefreshRender always has a key.
            characterId = !string.IsNullOrEmpty(CharacterId) ? CharacterId : "C_Merlin";
            itemId = CollectibleItemId;

            textTitle.HtmlText = Root.Instance.Localization.FormatString(Title);
            textAmount.HtmlText = Root.Instance.Localization.FormatString("UI.AmountX", CollectibleAmount);           
            iconDoubleScore.Visible = IsMultiplierActive;

            // Rendering needs the stage, so without one the work is deferred to the AddedToStage
            // handler.
            if (Stage == null)
            {
                AddedToStage += CollectionEventProgressPanel_AddedToStage;
            }
            else
            {
                RefreshRender();
            }
        }

        private void CollectionEventProgressPanel_AddedToStage(object sender, EventArgs e)
        {
            // The handler unsubscribes itself, so visuals load only on the first stage add.
            AddedToStage -= CollectionEventProgressPanel_AddedToStage;
            RefreshRender();
        }

        private void RefreshRender()
        {

            var charactersConf = Root.GetGlobalComponent<CharacterDataTable>();

            CharacterData characterData = null;
            // TryGetValue leaves characterData null for an unknown id, which skips the character
            // load without failing.
            charactersConf.Characters.TryGetValue(characterId, out characterData);
            if (characterData != null)
            {
                // The load runs unawaited, so the panel finishes setup before the character
                // appears.
                MoreAsync.FireAndForgetTask(LoadCharacter(characterData));
            }

            if (!string.IsNullOrEmpty(itemId))
            {
                FlashTools.LoadItem(item, itemId);
            }
        }

        async Task LoadCharacter(CharacterData characterData)
        {
            var go = await FlashTools.LoadCharacterAsync(render, characterData, cancellationToken: cts.Token);

            // A null result means nothing was loaded, and a character without an animation
            // controller is left in its default pose.
            if (go != null)
            {
                var animationController = go.GetComponent<CharacterAnimationController>();
                animationController?.ForceAnimation("pose_sad");
            }
        }
    }
}
