/*
 * Moves a character between two key positions and plays a jump animation chosen by how far it
 * travels. Init only configures the movement, while StartJump picks and plays the animation, loads
 * the current indices into the movement and then starts it.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/CharacterMovementController")]
    public class CharacterMovementController : Component
    {
        public Movement Movement { get; set; }

        public AnimationSequenceSelector AnimationSequenceSelector { get; set; }

        public int JumpFromKeyPositionIndex { get; set; }

        public int JumpToKeyPositionIndex { get; set; }

        [Verb]
        public void Init()
        {
            InitMovement();
        }

        [Verb]
        public void StartJump()
        {
            Animate();
            // The indices are reloaded here so that changes made after Init take effect before
            // Movement.Start.
            InitMovement();
            Movement.Start();
        }

        private void Animate()
        {
            // The difference is signed, so a jump from key 2 to 5 selects sequence 3 and a jump
            // from 5 to 2 selects -3.
            int cellDiff = JumpToKeyPositionIndex - JumpFromKeyPositionIndex;
            AnimationSequence animationSequence = AnimationSequenceSelector.GetComponent(cellDiff);
            animationSequence.PlayAnimationSequence();
        }

        private void InitMovement()
        {
            Movement.StartKeyIndex = JumpFromKeyPositionIndex;
            Movement.EndKeyIndex = JumpToKeyPositionIndex;
            Movement.Init();
        }
    }
}
