/*
 * Tracks how many balls of one color a tank still needs. CurrentBallCount rises through Fill and
 * returns to zero through Reset, and it is clamped to RequiredBallCount whenever it is set. Every
 * change to either count rewrites the label with the remaining number and plays a tick mark
 * animation chosen from the label's fade state. Setting BallColor recolors the tank through its
 * MaterialBallColorHandler.
 */
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using static Game.Utils.BallColorUtils;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/Tank")]
    public class Tank : Component
    {
        public LabelTextFader LabelTextFader { get; set; }
        public AnimatorHandler TickMarkFadeInAnimatorHandler { get; set; }
        public AnimatorHandler TickMarkFadeOutAnimatorHandler { get; set; }
        public MaterialBallColorHandler MaterialBallColorHandler { get; set; }
        
        private uint requiredBallCount;
        private uint currentBallCount;
        private BallColor ballColor;

        public BallColor BallColor { get => ballColor; set => SetBallColor(value); }
        public uint RequiredBallCount { get => requiredBallCount; set => SetRequiredBallCount(value); }
        public uint CurrentBallCount { get => currentBallCount; set => SetCurrentBallCount(value); }
        /// <summary>
        /// The remaining count is clamped the same way as the current count; for example, 5
        /// required and 2 current gives 3.
        /// </summary>
        public uint RemainedBallCount { get => ValidateCounter(RequiredBallCount - CurrentBallCount); }
        public bool IsFull { get => RequiredBallCount <= currentBallCount; }

        [Verb]
        public void Fill()
        {
            // Goes through the clamping setter, so with 3 required a fourth Fill keeps the count
            // at 3 and IsFull stays true.
            CurrentBallCount += 1;
        }

        [Verb]
        public void Reset() => CurrentBallCount = 0;

        private void SetBallColor(BallColor value)
        {
            ballColor = value;
            UpdateMaterialColor();
        }

        private void UpdateMaterialColor()
        {
            if (MaterialBallColorHandler != null)
            {
                MaterialBallColorHandler.BallColor = ballColor;
            }
        }

        private void SetRequiredBallCount(uint value)
        {
            requiredBallCount = value;
            UpdateText();
        }

        private void SetCurrentBallCount(uint value)
        {
            currentBallCount = ValidateCounter(value);
            UpdateText();
        }

        private void UpdateText()
        {
            UpdateLabelTextHandler();
            UpdateTickMarkAnimator();
        }

        private void UpdateLabelTextHandler()
        {
            if (LabelTextFader != null)
            {
                LabelTextFader.LabelTextValue = RemainedBallCount.ToString();
            }
        }

        private void UpdateTickMarkAnimator()
        {
            // A null LabelTextFader yields null here and falls to the default case, so no tick
            // mark animation plays. A label fading in triggers the tick mark fade-out, and a label
            // fading out triggers the fade-in.
            switch (LabelTextFader?.CurrentFadeState)
            {
                case LabelTextFader.FadeState.FadeIn:
                    TickMarkFadeOutAnimatorHandler?.PlayAnimations();
                    break;
                case LabelTextFader.FadeState.FadeOut:
                    TickMarkFadeInAnimatorHandler?.PlayAnimations();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clamps through float into the range 0 to RequiredBallCount, so a value above the
        /// requirement is cut down to it.
        /// </summary>
        private uint ValidateCounter(uint value) => (uint) GameMath.Clamp((float)value, 0f, (float)RequiredBallCount);
    }
}
