/*
 * Exposes the time-limited event config row and raises OnRefreshed whenever the table data
 * reloads, so listeners can reread TLEConfig.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using System;

namespace Game.DataTables
{
    public class TLEConfigDataTable : CrmTableComponent
    {
        public TLEConfigData TLEConfig { get; private set; }
        public event EventHandler OnRefreshed;

        protected override void OnTableRefreshed()
        {
            // The base refresh runs first, then TLEConfig is replaced from the "TLEConfig" table.
            // Only after that does the event fire, so handlers see the new values.
            base.OnTableRefreshed();
            TLEConfig = GetTable<ClassTable<TLEConfigData>>("TLEConfig").Table;
            OnRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public class TLEConfigData
        {
            public string TLEActiveEventName { get; private set; }
            public long TLEStartTime {  get; private set; }
            public long TLEEndTime {  get; private set; }
            public int UnlockLevel { get; private set; }
            public string FreeCharacter { get; private set; }
            public string ExtraCharacter { get; private set; }
        }
    }
}
