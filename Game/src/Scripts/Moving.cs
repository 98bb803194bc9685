/*
 * Moves its object back and forth between the Start and End world positions, captured once in
 * OnStart, with eased motion and one round trip every two Durations.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts
{
    [Ixtarex.Engine.Component("Scripts/Moving")]
    public class Moving : Component
    {
        public GameObject Start { get; set; }
        public GameObject End { get; set; }
        public float Duration { get; set; }

        Vector3 startPosition;
        Vector3 endPosition;
        Time startTime;

        public override void OnStart()
        {
            startPosition = Start.WorldPosition;
            endPosition = End.WorldPosition;
            startTime = World.TotalTime;
        }

        public override void OnUpdate()
        {
            Time time = World.TotalTime - startTime;
            float totalDuration = time.Seconds % (Duration*2);

            // Example with Duration 2: at 3 s, 3 % 4 is 3 and |3/2 - 1| gives an unsmoothed t of
            // 0.5, halfway; at 0 s the unsmoothed t is 1, the End end of the Lerp.
            float t = GameMath.Abs((totalDuration/Duration)-1f);
            t = GameMath.SmoothStep(t);

            Vector3 position = Vector3.Lerp(startPosition, endPosition, t);
            GameObject.WorldPosition = position;
        }
    }
}
