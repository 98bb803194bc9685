/*
 * Row types for the ExtraMoves and ExtraMovesCap tables; EconomyDataTable reads only the first row
 * of each.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
	public class ExtraMovesData : GenericElement<string>
	{
		public string Id {get;set;}
		public int RewardAmount { get; set; }
		public CurrencyType Currency { get; set; }
	}

    public class ExtraMovesCapData : GenericElement<string>
    {
        public string Id { get; set; }
        public int Amount { get; set; }
    }
}
