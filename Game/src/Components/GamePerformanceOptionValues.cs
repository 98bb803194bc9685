namespace Game.Components
{
    /// <summary>
    /// Values of the performance options that <see cref="GamePerformanceOptionApplier"/> receives.
    /// </summary>
    public static class GamePerformanceOptionValues
    {
        public static class VfxQuality
        {
            public const int VfxQualityLevel2_Level_01 = 1;
        }
    }
}
