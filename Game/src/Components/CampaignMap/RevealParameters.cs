namespace Game.Components.CampaignMap
{
    public class RevealParameters
    {
        public static RevealParameters Default { get; } = new RevealParameters();
        /// <summary>
        /// Holds the same values as Default but is a separate instance, so callers can only tell
        /// the two apart by reference.
        /// </summary>
        public static RevealParameters None { get; } = new RevealParameters();

        public string EffectPositionNode { get; set; }

        /// <summary>
        /// The scale of the burst effect. <see cref="EffectParameters.DefaultScale"/> is used if not specified. 
        /// </summary>
        public float? EffectScale { get; set; }
    }
}
