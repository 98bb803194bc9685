/*
 * Defines row types for tile links, powerup combos, chain length rewards, item sensitivity and
 * several tag tables, and loads each of them from its named sheet on refresh. Spawner calculator
 * tag lookups expand a tag into itself plus the tags listed for it.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;

namespace Game.DataTables
{
    public class TileConnection : GenericElement<string>
    {
        public string Id { get; set; }
        public List<string> CanConnectWith { get; set; }
    }

    public class PowerupCombo
    {
        public List<string> Ids { get; set; }
        public string Result { get; set; }
        public string ComboSFX { get; set; }
    }

	public class ChainLengthReward
	{
		/// <summary>
		/// The value is kept in a Pint. The setter relies on an implicit conversion from int, and
		/// the getter reads the value back through Get.
		/// </summary>
		public int ChainLength { get { return private_ChainLength.Get(); } set { private_ChainLength = value; } }
		private Pint private_ChainLength { get; set; }
		public string Reward { get; set; }
	}

    public class SensitiveItemAffection : GenericElement<string>
    {
        public string Id { get; set; }
        public List<string> AffectedBy { get; set; }
    }

    public class SpawnerCalculatorTags : GenericElement<string>
    {
        public string Id { get; set; }
        public List<string> Tags { get; set; }
    }

    public class TileCollectionTags : GenericElement<string>
    {
        public string Id { get; set; }
        public List<string> Tags { get; set; }
    }

    public class TargetSeekerTags : GenericElement<string>
    {
        public string Id { get; set; }
        public List<string> Tags { get; set; }
    }

    public class TargetSeekerGroupTags : GenericElement<string>
    {
        public string Id { get; set; }
        public List<string> Tags { get; set; }
    }

    [Validated, Component("DataTables/TileConnectionDataTable")]
    public class TileConnectionDataTable : CrmTableComponent
    {
        public Dictionary<string, TileConnection> TileConnections { get; private set; }
        public List<PowerupCombo> PowerupCombos { get; private set; }
        public List<ChainLengthReward> ChainLengthRewardData { get; private set; }
        public Dictionary<string, SensitiveItemAffection> SensitiveItemAffections { get; private set; }
        public Dictionary<string, SpawnerCalculatorTags> SpawnerCalculatorTags { get; private set; }
        public Dictionary<string, TileCollectionTags> TileCollectionTags { get; private set; }
        public Dictionary<string, TargetSeekerTags> TargetSeekerTags { get; private set; }
        public Dictionary<string, TargetSeekerGroupTags> TargetSeekerGroupTags { get; private set; }

        /// <summary>
        /// When no database is loaded, every property keeps its previous value, but Validate still
        /// runs.
        /// </summary>
        protected override void OnTableRefreshed()
        {
            if (Database != null)
            {
                // Keyed sheets become dictionaries, while PowerupCombos and ChainLengthRewards
                // stay as ordered lists.
                TileConnections = GetTable<GenericTable<string, TileConnection>>("Connections").Table;
                PowerupCombos = GetTable<GenericListTable<PowerupCombo>>("PowerupCombos").Table;
                ChainLengthRewardData = GetTable<GenericListTable<ChainLengthReward>>("ChainLengthRewards").Table;
                SensitiveItemAffections = GetTable<GenericTable<string, SensitiveItemAffection>>("SensitiveItemAffections").Table;
                SpawnerCalculatorTags = GetTable<GenericTable<string, SpawnerCalculatorTags>>("SpawnerCalculatorTags").Table;
                TileCollectionTags = GetTable<GenericTable<string, TileCollectionTags>>("TileCollectionTags").Table;
                TargetSeekerTags = GetTable<GenericTable<string, TargetSeekerTags>>("TargetSeekerTags").Table;
                TargetSeekerGroupTags = GetTable<GenericTable<string, TargetSeekerGroupTags>>("TargetSeekerGroupTags").Table;
            }
            Validate();
        }

        private void Validate()
        {
        }

        /// <summary>
        /// The result always starts with the tag itself, so callers can match it even when the tag
        /// has no entry. For tag "A" listed with Tags ["B", "C"] the result is ["A", "B", "C"], and
        /// for an unlisted tag it is just ["A"].
        /// </summary>
        public IEnumerable<string> GetSpawnerCalculatorTags(string tag)
        {
            List<string> ret = new List<string>() { tag };
            SpawnerCalculatorTags t;
            SpawnerCalculatorTags.TryGetValue(tag, out t);
            if(t == null)
            {
                return ret;
            }
            ret.AddRange(t.Tags);

            return ret;
        }
    }
}
