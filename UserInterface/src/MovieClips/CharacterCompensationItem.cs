/*
 * Shows a character as a compensation entry. Each time the control is added to the stage, it
 * starts a fire-and-forget load of its character into itself. Removing it from the stage cancels
 * that load through the shared token source. A cancelled source is replaced before the next load,
 * so adding the item again reloads the character with a live token.
 */
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System;
using System.Threading;

namespace UserInterface.MovieClips
{
    public class CharacterCompensationItem : Control,
                                             IFastAccess
    {
        private CharacterData characterData;
        /// <summary>
        /// Source for the current load; it is replaced when a cancelled item is added to the stage
        /// again.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public CharacterCompensationItem(CharacterData charId)
        {
            this.characterData = charId;
            this.AddedToStage    += this.CompensationCharacter_AddedToStage;
            this.RemovedFromStage += this.CharacterCompensationItem_RemovedFromStage;
            // The top bar is hidden as soon as an item is constructed, before it reaches the
            // stage.
            Topbar.Instance.Hide(true);
        }

        private void CharacterCompensationItem_RemovedFromStage(object sender, EventArgs e)
        {
            // This stops a load still in progress. The source is not disposed and stays cancelled
            // until the next add replaces it.
            this.cancellationTokenSource.Cancel();
        }

        private void CompensationCharacter_AddedToStage(object sender, EventArgs e)
        {
            // An uncancelled source is reused, so a second add without a removal in between passes
            // the same token to another load.
            if (this.cancellationTokenSource.IsCancellationRequested)
            {
                this.cancellationTokenSource = new CancellationTokenSource();
            }
            FlashTools.LoadCharacterAsync(this, this.characterData, false, null,
                                          this.cancellationTokenSource.Token).FireAndForgetTask();
        }
    }
}
