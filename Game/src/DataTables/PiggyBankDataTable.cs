/*
 * Reloads the piggy bank configuration from the "PiggyBank" class table on every refresh. It
 * exposes that configuration only through the IPiggyBankDataProvider interface.
 */
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.DataTables.PiggyBank;
using Game.Components.Notifications;

namespace Game.DataTables
{
    [Component("DataTables/PiggyBankDataTable", true)]
    public class PiggyBankDataTable : CrmTableComponent, IFastAccess
    {
        public IPiggyBankDataProvider PiggyBankData { get; set; }

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();
            PiggyBankData = GetTable<ClassTable<PiggyBankDataProvider>>("PiggyBank").Table;
        }
    }
}
