/*
 * Names the location to switch to; handlers can add tasks to TasksToWait, which starts as an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.DataTables;
using Game.Scripts.Events;

namespace Game.Scripts.Events
{
    public class MapSwitchingEventArgs : EventArgs
    {
        public CampaignDataTable.LocationData LocationToSwitch { get; set; }

        public List<Task> TasksToWait { get; set; } = new List<Task>();
    }
}
