namespace Game.Components.CampaignMap
{
    public class PoiMeshParameters
    {
        /// <summary>
        /// One shared instance, so changing its properties affects every caller that uses Default.
        /// </summary>
        public static PoiMeshParameters Default { get; } = new PoiMeshParameters();

        /// <summary>
        /// Defines if the narratives have been discovered on the poi. This dictates if the translator will be added of not.
        /// </summary>
        public bool Unlocked { get; set; } = true;

        /// <summary>
        /// Defines if the 3D object will be visible or not.
        /// </summary>
        public bool Visible { get; set; } = true;
    }
}
