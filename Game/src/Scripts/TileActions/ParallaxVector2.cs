using Ixtarex.Engine;

namespace Game.Scripts.TileActions
{
    /// <summary>
    /// Breaks down the task of adding parallax to a transform into two separate axis
    /// </summary>
    public class ParallaxVector2
    {
        /// <summary>
        /// The Parallax rules for assigning the X component of this vector
        /// </summary>
        public ParallaxAxis X { get; set; } = new ParallaxAxis
        {
            Range = new Vector2(-1, 1),
            Multiplier = 60,
            ParallaxScale = 0.9f
        };
        
        /// <summary>
        /// The Parallax rules for assigning the Y component of this vector
        /// </summary>
        public ParallaxAxis Y { get; set; } = new ParallaxAxis
        {
            Range = new Vector2(-1, -1),
            Multiplier = 150,
            ParallaxScale = 1
        };

        /// <summary>
        /// Calculate a new parallax position for the given world position.
        /// </summary>
        public Vector3 CalculateParallax(Vector3 targetWorldPosition)
        {
            // X: 0.9 times the position plus a random -60..60; Y: the range -1..-1 is fixed, so Y
            // is always the position minus 150 (200 gives 50).
            float x = X.CalculateParallax(targetWorldPosition.X);
            float y = Y.CalculateParallax(targetWorldPosition.Y);
            // Depth is always reset to 0, whatever the target's Z is.
            const int z = 0;
            
            return new Vector3(x, y, z);
        }
    }
    
}
