/*
 * Holds per-currency limits and generation times from the Currencies table, plus the first rows of
 * the ExtraMoves and ExtraMovesCap tables, all refreshed in OnTableRefreshed. CurrencyData also
 * derives localization ids from its Id, and a maximum that for lives can include a passive reward.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Aspects;

namespace Game.DataTables
{
	public class CurrencyData : GenericElement<CurrencyType>
	{
		public CurrencyType Id { get; set; }
		public long MinLimit { get; set; } = long.MinValue;
        public long MaxLimit { get; set; } = long.MaxValue;
        /// <summary>
        /// For example, Life with MaxLimit 5, an eligible player and PassiveLifeRewardAmount 2
        /// gives 7. Other currencies, a missing Economy component or an ineligible player give
        /// MaxLimit.
        /// </summary>
        public long AbsoluteMaxLimit
        {
            get
            {
                if (Id == CurrencyType.Life)
                {
                    var economy = GameApplication.Instance.World.GetGlobalComponent<Game.Components.Economy>();
                    if (economy?.EligibleForPassiveLifeReward ?? false)
                    {
                        return MaxLimit + economy.SaveData.PassiveCurrency.PassiveLifeRewardAmount;
                    }
                }

                return MaxLimit;
            }
        }
        public long GenerationTime { get; set; } = 0;

		/// <summary>
		/// Formats the enum name, so Life yields "Items.Life_Name".
		/// </summary>
		public LocId NameLocId => (LocId)string.Format("Items.{0}_Name", Id);
		public LocId ShortDescLocId => (LocId)string.Format("Items.{0}_ShortDesc", Id);
		public LocId LongDescLocId => (LocId)string.Format("Items.{0}_LongDesc", Id);
	}

	public class EconomyDataTable : CrmTableComponent, IFastAccess
    {
        public Dictionary<CurrencyType, CurrencyData> CurrenciesData { get; private set; }

		public ExtraMovesData ExtraMovesRewardData { get; private set; }
        public ExtraMovesCapData ExtraMovesCapData { get; private set; }

		protected override void OnTableRefreshed()
		{
			if (Database == null) return;
            var currenciesTable = GetTable<GenericTable<CurrencyType, CurrencyData>>("Currencies");

			// Only the first row is used. An empty table throws here, before CurrenciesData is
			// assigned, so the earlier currency data is kept.
			ExtraMovesRewardData = GetTable<GenericListTable<ExtraMovesData>>("ExtraMoves").Table[0];
            ExtraMovesCapData = GetTable<GenericListTable<ExtraMovesCapData>>("ExtraMovesCap").Table[0];
            CurrenciesData = currenciesTable.Table;
		}
	}
}
