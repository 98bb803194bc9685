/*
 * Callback contract notified with the color of each collected ball.
 */
using Game.Utils;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    public interface IBallCollectedHandler
    {
        void OnBallCollected(BallColorUtils.BallColor ballColor);
    }
}
