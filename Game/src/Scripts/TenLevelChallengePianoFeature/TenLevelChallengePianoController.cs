/*
 * Presents the piano as a score display, where the score is PianoFeature's current key index. Init
 * places the character on a score, and StartScoringTo jumps to a new score and returns a task that
 * completes with true on landing. Whitening and completion calls are passed on to their
 * components. Each numeric input must lie between 0 and the colored key count, inclusive, or an
 * ArgumentException is thrown.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Threading.Tasks;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    /// <summary>
    /// Controller of Ten Level Challenge Piano.
    /// Act as entry point to control it.
    /// </summary>
    [Component(menuPath: "Scripts/TenLevelChallenge/TenLevelChallengePianoController")]
    public class TenLevelChallengePianoController : Component,
        ITenLevelChallengePianoController, IFastAccess
    {
        public PianoFeature PianoFeature { get; set; }
        public PianoKeyColoring PianoKeyColoring { get; set; }
        public TenLevelChallengePianoCompleter PianoCompleter { get; set; }

        /// <summary>
        /// Changes only when a jump ends, because PianoFeature copies its next index into the
        /// current one on OnJumpEnding.
        /// </summary>
        public int Score => PianoFeature.CurrentKeyPositionIndex;
        public int KeyCount => PianoKeyColoring.PianoColoredKeys.Count;

        public void Init(int score)
        {
            ChecKeyPositionValidity(score, nameof(Init));

            PianoFeature.CurrentKeyPositionIndex = score;
            // Current and next are both set to the score, so the starting positions describe no
            // movement.
            PianoFeature.NextKeyPositionIndex = score;

            PianoFeature.Init();
        }

        public async Task<bool> StartScoringTo(int nextScore)
        {
            ChecKeyPositionValidity(nextScore, nameof(StartScoringTo));

            PianoFeature.CurrentKeyPositionIndex = Score;
            PianoFeature.NextKeyPositionIndex = nextScore;

            return await PianoFeature.PlayAsTask();
        }

        public void WhitenKeys(int keyCount)
        {
            ChecKeyPositionValidity(keyCount, nameof(WhitenKeys));
            PianoKeyColoring.SwitchToDefaultKey(keyCount);
        }
        public void ResetKeyWhitening() => PianoKeyColoring.SwitchToColoredKey();

        public void SetCompleted() => PianoCompleter.SetCompleted();
        public void SetIncompleted() => PianoCompleter.SetIncompleted();

        private void ChecKeyPositionValidity(int keyCount, string entryName)
        {
            if (!IsKeyPositionValid(keyCount))
            {
                var keyCountName = nameof(keyCount);
                var message = $"{keyCountName}={keyCount} is invalid from {entryName}";
                // The message names the caller, as in "keyCount=12 is invalid from
                // StartScoringTo", while the parameter name is always keyCount.
                throw new ArgumentException(message, keyCountName);
            }
        }
        /// <summary>
        /// The upper bound is inclusive: with 10 colored keys, a score of 10 passes and 11 throws.
        /// </summary>
        private bool IsKeyPositionValid(int score) => 
            0 <= score && score <= KeyCount;
    }
}
