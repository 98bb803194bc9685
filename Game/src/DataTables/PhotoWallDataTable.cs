/*
 * Raises an event after each refresh of the photo wall table, and declares the row shapes for
 * photo wall segments and locations.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.CaptainPlanet;
using Newtonsoft.Json;
using Ixtarex.Aspects;

namespace Game.DataTables
{
    [Component("DataTables/PhotoWallDataTable", true)]
    public class PhotoWallDataTable : CrmTableComponent, IFastAccess
    {
        /// <summary>
        /// The null-conditional Invoke makes a refresh with no subscribers a no-op.
        /// </summary>
        public event Action OnRefreshed;

        protected override void OnTableRefreshed()
        {
            OnRefreshed?.Invoke();
        }
    }

    public class PhotoWallSegmentData
    {
        public string SegmentId { get; private set; }
        public string POI { get; private set; }
    }

    public class PhotoWallLocationData
    {
        public string SegmentId { get; private set; }
        public string RewardPool { get; private set; }
        public int income_step { get; private set; }
    }
}
