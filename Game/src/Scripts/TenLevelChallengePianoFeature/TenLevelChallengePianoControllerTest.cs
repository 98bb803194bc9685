/*
 * Verbs that call each TenLevelChallengePianoController operation with the scores and key count
 * stored in this component's properties.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component(menuPath: "Scripts/TenLevelChallenge/TenLevelChallengePianoControllerTest")]
    public class TenLevelChallengePianoControllerTest : Component, IFastAccess
    {
        public TenLevelChallengePianoController Piano { get; set; }
        public int CurrentScore { get; set; }
        public int NextScore { get; set; }
        public int WhitenKeysCount { get; set; }

        /// <summary>
        /// Throws ArgumentException if CurrentScore lies outside 0 to KeyCount.
        /// </summary>
        [Verb]
        public void InitWithCurrentScore() => Piano.Init(CurrentScore);

        [Verb]
        public void StartScoringToNextScore()  =>
            Piano.StartScoringTo(NextScore).FireAndForgetTask();

        [Verb]
        public void WhitenKeys() => Piano.WhitenKeys(WhitenKeysCount);

        [Verb]
        public void ResetKeyWhitening() => Piano.ResetKeyWhitening();

        [Verb]
        public void SetCompleted() => Piano.SetCompleted();

        [Verb]
        public void SetIncompleted() => Piano.SetIncompleted();
    }
}
