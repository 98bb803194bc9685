/*
 * Implements RandomGenerator with a System.Random built from the seed held by the base class.
 * Reset rebuilds it from that seed, so the same sequence repeats.
 */
namespace Game.Utils
{
    public class SystemRandom : RandomGenerator
    {
        private System.Random rng;

        public SystemRandom()
        {
            // Uses the seed field from RandomGenerator, as set by its parameterless constructor.
            rng = new System.Random(seed);
        }

        public SystemRandom(int seed) : base(seed)
        {
            rng = new System.Random(seed);
        }

        public override int Next()
        {
            return rng.Next();
        }

        public override double NextDouble()
        {
            return rng.NextDouble();
        }

        public override int Range(int minValue, int maxValue)
        {
            // As with System.Random.Next, maxValue is exclusive.
            return rng.Next(minValue, maxValue);
        }

        public override int Range(int maxValue)
        {
            return rng.Next(maxValue);
        }

        public override float Range(float maxValue)
        {
            return (float)(rng.NextDouble() * maxValue);
        }

        public override float Range(float minValue, float maxValue)
        {
            // Scales NextDouble's [0,1) range onto [minValue,maxValue); for example, bounds 2 and
            // 5 with a draw of 0.5 give 3.5.
            return (float)(rng.NextDouble() * (maxValue-minValue) + minValue);
        }

        public override void Reset()
        {
            rng = new System.Random(seed);
        }
    }
}
