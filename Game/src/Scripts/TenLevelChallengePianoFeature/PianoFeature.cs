using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Threading.Tasks;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    /// <summary>
    /// Entry point for controlling the piano and the character.
    /// </summary>
    [Component(menuPath: "Scripts/TenLevelChallenge/PianoFeature")]
    public class PianoFeature : Component, IFastAccess
    {
        public PianoController PianoController { get; set; }
        public CharacterMovementController CharacterMovementController { get; set; }
        public CharacterEventHandler CharacterEventHandler { get; set; }
        public int CurrentKeyPositionIndex { get; set; }
        public int NextKeyPositionIndex { get; set; }

        /// <summary>
        /// Handlers are attached in OnStart and detached in OnStop, so key presses follow the
        /// character's jumps only while the component runs.
        /// </summary>
        public override void OnStart() => StartHandleKeysOnCharacterJump();
        public override void OnStop() => StopHandleKeysOnCharacterJump();

        [Verb]
        public void Init()
        {
            // The key at the current index is pressed before the controller is initialised, so the
            // character starts standing on a pressed key.
            PressCurrentPianoKey();
            InitCharacterPositions();

            CharacterMovementController.Init();
        }

        /// <summary>
        /// Plays the character jump from the
        /// <see cref="CurrentKeyPositionIndex"/> to the 
        /// <see cref="NextKeyPositionIndex"/>
        /// </summary>
        [Verb]
        public void Play()
        {
            // From and to indices are copied again on every play, because callers change
            // CurrentKeyPositionIndex and NextKeyPositionIndex between jumps.
            InitCharacterPositions();
            CharacterMovementController.StartJump();
        }

        /// <summary>
        /// Play the Piano animation as a task.
        /// This Task can be awaited in a coroutine or async method.
        /// Play the first task which registers the event and then
        /// start the "await" part.
        /// </summary>
        public Task<bool> PlayAsTask()
        {
            // PianoPlay starts the jump and completes its task when the jump has ended.
            var task = new PianoPlay(this);
            task.StartTask();
            return task.Task;
        }

        private void StartHandleKeysOnCharacterJump()
        {
            var eventHandler = CharacterEventHandler;
            // The key being left is released as the jump starts, while CurrentKeyPositionIndex
            // still names it.
            eventHandler.OnJumpStarted += ReleaseCurrentPianoKey;
            // Order matters: the index must move to the target before PressCurrentPianoKey runs on
            // the same event, or the key just left would be pressed again.
            eventHandler.OnJumpEnding += SetNextAsCurrentKeyPosition;
            eventHandler.OnJumpEnding += PressCurrentPianoKey;
        }

        private void StopHandleKeysOnCharacterJump()
        {
            var eventHandler = CharacterEventHandler;
            // Each handler is removed exactly as it was added in StartHandleKeysOnCharacterJump.
            eventHandler.OnJumpStarted -= ReleaseCurrentPianoKey;
            eventHandler.OnJumpEnding -= SetNextAsCurrentKeyPosition;
            eventHandler.OnJumpEnding -= PressCurrentPianoKey;
        }

        private void SetNextAsCurrentKeyPosition()
        {
            CurrentKeyPositionIndex = NextKeyPositionIndex;
        }

        private void InitCharacterPositions()
        {
            CharacterMovementController.JumpFromKeyPositionIndex = CurrentKeyPositionIndex;
            CharacterMovementController.JumpToKeyPositionIndex = NextKeyPositionIndex;
        }

        private void PressCurrentPianoKey()
        {
            // The controller's index is set before every press or release, since it holds no
            // position of its own.
            PianoController.CurrentKeyPositionIndex = CurrentKeyPositionIndex;
            PianoController.PressCurrentKey();
        }

        private void ReleaseCurrentPianoKey()
        {
            PianoController.CurrentKeyPositionIndex = CurrentKeyPositionIndex;
            PianoController.ReleaseCurrentKey();
        }
    }
}
