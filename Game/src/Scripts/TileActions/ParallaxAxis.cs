using Ixtarex.Engine;

namespace Game.Scripts.TileActions
{
    /// <summary>
    /// Implements the logic for one axis of a transform parallax offset.
    /// </summary>
    public class ParallaxAxis
    {
        /// <summary>
        /// A random value in this range is calculated, which is then multiplied by the <see cref="Multiplier"/>
        /// </summary>
        public Vector2 Range { get; set; } = new Vector2(-1, 1);

        /// <summary>
        /// The whole value of the random range is multiplied by this, before being added to the world position parallax
        /// </summary>
        public float Multiplier { get; set; } = 60;
        
        
        /// <summary>
        /// The world position is multiplied by this before calculating the next world position from distribution
        /// </summary>
        public float ParallaxScale { get; set; } = 1;
        
        /// <summary>
        /// Parallax is calculated from this axis with the specified world position. The value from this function
        /// is applied to that world position.
        /// </summary>
        public float CalculateParallax(float startPosition) => CalculateDispersion() + CalculateParallaxWorldPosition(startPosition);

        /// <summary>
        /// With the default range -1..1 and multiplier 60 this gives a value in -60..60.
        /// </summary>
        private float CalculateDispersion() => Random.Range(Range.X, Range.Y, RandomType.Default) * Multiplier;

        /// <summary>
        /// For example, position 100 with scale 0.9 gives 90.
        /// </summary>
        private float CalculateParallaxWorldPosition(float worldPosition) => worldPosition * ParallaxScale;
    }
}
