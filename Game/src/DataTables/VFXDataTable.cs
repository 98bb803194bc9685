/*
 * Maps VFX ids to pooling settings loaded from the VFXPool table. Each row's Filename is its Id,
 * and by default a row pre-pools one instance, releases at clip end and doesn't block the
 * level-end sequence.
 */
using System.Collections.Generic;

using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine;
using Ixtarex.CaptainPlanet;

namespace Game.DataTables
{
    public class VFXData : GenericElement<string>
    {
        public string Id { get; set; }
        public string Filename
        {
            get { return Id; }
        }
        public int InstancesToPrePool { get; set; } = 1;
        public bool AutoReleaseAtClipEnd { get; set; } = true;
        public bool BlocksLevelEndSequence { get; set; } = false;
    }

    [ComponentAttribute("DataTables/VFXDataTable", true)]
    public class VFXDataTable : CrmTableComponent
    {
        public Dictionary<string, VFXData> Items { get; private set; }

	    protected override void OnTableRefreshed()
        {
            // Without a database Items keeps its earlier value, which is null before the first
            // refresh that has one.
            if(Database == null)
            {
                return;
            }

            Items = GetTable<GenericTable<string, VFXData>>("VFXPool").Table;
            Validate();
        }

        private void Validate()
        {
	    }
    }
}
