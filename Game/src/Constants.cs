/*
 * Game-wide constants: tile radius, UI scale, cluster and spawn limits, and shader modifier and
 * parameter names.
 */
namespace Game
{
    public static class Constants
    {
        public const float defaultTileRadius = 3.75f;
        public const float uiScale = 1.44f;
        /// <summary>
        /// RandomAgent applies the same threshold with a literal 2 rather than reading this value.
        /// </summary>
        public const int minClusterSize = 2;
        public const int failsafeMinClusters = 1;
        public const int spawnAreaCount = 3;
        public const string fadeToColorModifierName = "FadeToColor";
        public const string fadeColorParameterName = "FadeColour";
        public const string fadeRatioParameterName = "FadeRatio";
        public const string materialObjectName = "Materials";
        public const string kReferencesCategory = "References";
    }
}
