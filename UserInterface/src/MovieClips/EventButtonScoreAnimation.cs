/*
 * Plays a "+score" animation on an event button, with a doubling stage when a multiplier is
 * active. The constructor chooses the start label, shows the base score and, given an indicator
 * tag, loads an item whose material fade tracks the render clip's alpha every frame. A per-frame
 * handler reacts to frame labels. "change_number" shows the doubled score, and "_next_anim"
 * releases ShouldStartNextAnim waiters early when rewards are hidden. An "_end" label unhooks the
 * handler, releases waiters and removes the control from its parent.
 */
using Game;
using Game.Components;
using Game.Utils;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Threading.Tasks;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class EventButtonScoreAnimation : Ixtarex.Engine.UI.Controls.Control
    {
        public MovieClip render;
        public UITextField textScore;

        private int scoreWithoutMultiplier;
        private bool showRewards;
        private MaterialFade materialFade;
        /// <summary>
        /// Continuations run asynchronously so awaiting code does not run inside the frame handler,
        /// and TrySetResult makes repeated label hits harmless.
        /// </summary>
        private TaskCompletionSource<bool> shouldStartNextAnim = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        public EventButtonScoreAnimation(bool showRewards, int scoreWithoutMultiplier, bool HasMultiplier, string scoreIndicatorTag) 
        {
            this.scoreWithoutMultiplier = scoreWithoutMultiplier;
            this.showRewards = showRewards;
            GotoAndPlay(HasMultiplier ? "double_start" : "single_start");
            textScore.Label = Root.Instance.Localization.FormatString("common.PlusAmount", scoreWithoutMultiplier);
            InitMaterialFade(scoreIndicatorTag);
            EnterFrame += ButtonLeaderboardCollectingAnimation_EnterFrame;
        }

        private void InitMaterialFade(string scoreIndicatorTag)
        {
            if (!string.IsNullOrEmpty(scoreIndicatorTag))
            {
                // The loaded item starts fully faded and then follows the render clip's alpha
                // through Fade.
                var gameObject = FlashTools.LoadItem(render, scoreIndicatorTag);
                materialFade = gameObject.GetOrAddComponent<MaterialFade>();
                materialFade.Fade = 0.0f;
            }
        }

        private void ButtonLeaderboardCollectingAnimation_EnterFrame(object sender, EventArgs e)
        {
            Fade();
            if (CurrentFrameLabel != null)
            {
                if (CurrentFrameLabel == "change_number")
                {
                    // Computed from the stored base, so with 50 it shows "+100" however many
                    // frames carry this label.
                    textScore.Label = Root.Instance.Localization.FormatString("common.PlusAmount", scoreWithoutMultiplier * 2);
                }

                else if (!showRewards && CurrentFrameLabel.EndsWith("_next_anim"))
                {
                    shouldStartNextAnim.TrySetResult(true);
                }

                else if (CurrentFrameLabel.EndsWith("_end"))
                {
                    EnterFrame -= ButtonLeaderboardCollectingAnimation_EnterFrame;
                    shouldStartNextAnim.TrySetResult(true);
                    Parent?.RemoveChild(this);
                }
            }
        }
        private void Fade()
        {
            // Skipped when no indicator was loaded or its object has been disposed.
            if ((materialFade != null) && !materialFade.GameObject.IsNullOrDisposed())
            {
                materialFade.Fade = render.Alpha;
            }
        }

        /// <summary>
        /// Completes once, and calls made after that return immediately.
        /// </summary>
        public async Task ShouldStartNextAnim()
        {
            await shouldStartNextAnim.Task;
        }
    }
}
