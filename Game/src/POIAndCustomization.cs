using Game.DataTables;

namespace Game
{
    /// <summary>
    /// Represents an append of POI + Customization tuple (POI, Customization)
    /// This class is useful for identifying narrative to play! Eg. (Bank, 0) => main; (Bank, 1) => Cust 1
    /// CustomizationIndex must be and is between 0 and number of customization Related to a POI
    /// POI property equals to the CampaignDataTable.POI.Row record related to the attached POI
    /// = null if isMain flag raised as "MAIN" POI has no customization
    /// </summary>
    public class POIAndCustomization
    {
        /// <summary>
        /// Compared by reference in Equals, so two pairs match only when they share the same
        /// PoiData instance.
        /// </summary>
        public CampaignDataTable.PoiData POI { get; }
        public int CustomizationIndex { get; }
        /// <summary>
        /// Index 0 is the main story; customization n reads entry n - 1 of the POI's
        /// per-customization lists.
        /// </summary>
        public bool IsMain => CustomizationIndex == 0;
        /// <summary>
        /// The null check applies only to the main case; a customization with a null POI throws
        /// here.
        /// </summary>
        public string NarrativeID => IsMain ? POI?.Narrative : POI.CustomizationNarratives[CustomizationIndex - 1];
        public string CharacterID => IsMain ? POI?.MainCharacter : POI.CustomizationCharacters[CustomizationIndex - 1];
        /// <summary>
        /// Main has no price and yields an empty string instead of reading the price list.
        /// </summary>
        public string CustomizationPrice => IsMain ? string.Empty : POI.CustomizationPrices[CustomizationIndex - 1];

        /// <summary>
        /// Not part of Equals or GetHashCode, so a placeholder equals a normal pair with the same
        /// POI and index.
        /// </summary>
        public bool ComingSoonPlaceholder { get; } = false;

        /// <summary>
        /// Create as POI and Customization pair
        /// We then can identified which narrative to play! Eg. (Bank, 0) => main; (Bank, 1) => Customization 1
        /// </summary>
        /// <param name="poi">POI as defined in CampaignDataTable.POI.xml</param>
        /// <param name="customizationIndex">index of customization as defined in CampaignDataTable.POI.xml</param>
        public POIAndCustomization(
            CampaignDataTable.PoiData poi,
            int customizationIndex,
            bool comingSoonPlaceholder = false)
        {
            CustomizationIndex = customizationIndex;
            ComingSoonPlaceholder = comingSoonPlaceholder;
            POI = poi;
        }

        /// <summary>
        /// Gives "Main" for index 0 and "CustN" otherwise; throws when POI is null.
        /// </summary>
        public override string ToString() => POI.POI + ":" + CustomizationIndexToString();

        private string CustomizationIndexToString() =>
            CustomizationIndex == 0
                ? "Main"
                : $"Cust{CustomizationIndex}";

        public override bool Equals(object other)
        {
            if (other is POIAndCustomization poiAndCustomization)
            {
                return Equals(poiAndCustomization);
            }

            return false;
        }

        /// <summary>
        /// Throws when other is null, because other.POI is read without a check.
        /// </summary>
        public bool Equals(POIAndCustomization other) => POI == other.POI && CustomizationIndex == other.CustomizationIndex;

        /// <summary>
        /// The tuple hash agrees with Equals since both use POI and CustomizationIndex.
        /// </summary>
        public override int GetHashCode() => (POI, CustomizationIndex).GetHashCode();
    }
}
