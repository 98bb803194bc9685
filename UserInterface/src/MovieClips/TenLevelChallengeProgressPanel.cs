/*
 * Shows a challenge panel with a localized title and a lives count that drops from the current
 * value to one fewer. It loads a fixed character into render asynchronously and forces a sad pose
 * on it. As in the other panels, loading waits until the panel is on the stage. The
 * CancellationTokenSource made in the constructor supplies the token for that load.
 */
using System.Threading;
using System.Threading.Tasks;
using Game.Characters.Animators;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Manhattan;
using static Ixtarex.Engine.UI.Animation.TweenPresets;


namespace UserInterface.MovieClips {
    public class TenLevelChallengeProgressPanel : EventProgressPanel {
        [Fast] private CancellationTokenSource cts;

        [Fast] public MovieClip arrow;
        [Fast] public MovieClip iconLeft;
        [Fast] public MovieClip iconRight;
        [Fast] public MovieClip cross;
        [Fast] public Textfield textOldAmount;
        [Fast] public Textfield textNewAmount;

        public TenLevelChallengeProgressPanel(string Title, int CurrentLives) {
            cts = new CancellationTokenSource();

            textTitle.HtmlText = Root.Instance.Localization.FormatString(Title);
            textOldAmount.HtmlText = CurrentLives.ToString();
            // The new amount is always CurrentLives minus one. For example, 3 shows 3 and 2, while
            // 0 shows 0 and -1.
            textNewAmount.HtmlText = (CurrentLives - 1).ToString();

            if (Stage == null) {
                AddedToStage += CollectionEventProgressPanel_AddedToStage;
            }
            else {
                RefreshRender();
            }
        }

        private void CollectionEventProgressPanel_AddedToStage(object sender, System.EventArgs e) {
            AddedToStage -= CollectionEventProgressPanel_AddedToStage;
            RefreshRender();
        }

        private void RefreshRender() {
            // The load is started without being awaited, so this method returns before the
            // character appears.
            LoadCharacter().FireAndForgetTask();
        }
        
        private async Task LoadCharacter() {
            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            var characterData = characterDataTable.Characters["C_Mickey"];

            // Passing the token from cts lets that source cancel the load.
            var go = await FlashTools.LoadCharacterAsync(render, characterData, false, null, cts.Token);
            // A null result skips the pose. The null-conditional call also skips it when the
            // object has no animation controller.
            if (go != null)
            {
                CharacterAnimationController animationController = go.GetComponent<CharacterAnimationController>();
                animationController?.ForceAnimation("pose_sad");
            }
        }
    }
}
