/*
 * Piano progress display: initialise with a score, asynchronously score toward a next value with a
 * bool result, whiten or reset keys, and mark completed or not.
 */
using System.Threading.Tasks;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    public interface ITenLevelChallengePianoController
    {
        int Score { get; }
        void Init(int score);
        Task<bool> StartScoringTo(int nextScore);
        void WhitenKeys(int keyCount);
        void ResetKeyWhitening();
        void SetCompleted();
        void SetIncompleted();
    }
}
