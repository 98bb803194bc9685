/*
 * After each table refresh, attaches the CaptainPlanet changer for the table's file to its
 * database. This happens only when a database exists and game config is loaded; otherwise the
 * changer is left as it was.
 */
using Ixtarex.Engine;

namespace Ixtarex.CaptainPlanet
{
    public class CrmTableComponent : TableComponent
    {
        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            if (Database != null && captainPlanet?.HasGameConfig == true)
            {
                Database.Changer = captainPlanet.GetChanger(Database.File);
            }
        }
    }
}
