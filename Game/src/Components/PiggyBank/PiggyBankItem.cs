/*
 * Models the piggy bank as an inventory item with one shared, lazily created instance. Parse maps
 * only the exact id string to that instance, and whether the item can be used is decided by the
 * world's piggy bank manager.
 */
using Game.Items;
using Ixtarex.Engine;

namespace Game.Components.PiggyBank
{
	public class PiggyBankItem: InventoryItemBase
	{
		public const string Name = "PiggyBank";
		public override string Id => Name;
		public override bool CanUse()
		{
			// Usability is read live from the global PiggyBankManager on each call, so it follows
			// the manager's state without any change to the item.
			return GameApplication.Instance.World.GetGlobalComponent<PiggyBankManager>().CanOpenPiggyBank;
        }
        private static PiggyBankItem instance = null;
        public static PiggyBankItem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PiggyBankItem();
                }
                return instance;
            }
        }
        
        public static PiggyBankItem Parse(string itemId)
        {
            if (itemId == PiggyBankItem.Name)
            {
                return Instance;
            }
            return null;
        }

	}
}
