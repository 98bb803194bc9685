namespace Game.Utils
{
    using Ixtarex.Util;

    /// <summary>
    /// Describes clipping made via slider masks.
    /// </summary>
    public struct ClippingInfo
    {
        /// <summary>
        /// Slider mask-based clipping begin percent.
        /// </summary>
        [Range(0,1)]
        public float BeginPercent { get; set; }

        /// <summary>
        /// Slider mask-based clipping end percent.
        /// </summary>
        [Range(0,1)]
        public float EndPercent { get; set; }

        public override string ToString()
        {
            // Both values are fractions in 0 to 1, so 0.25 to 0.75 prints as "0.25–0.75", not
            // percentages.
            return $"{BeginPercent}–{EndPercent}";
        }
    }
}
