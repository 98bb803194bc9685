/*
 * Loads two lists from table data, each pairing a CharacterType with a string id: localisation ids
 * from the "LocIds" table and photo ids from the "PhotoIds" table.
 */
using Game.Inventories;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace Game.DataTables
{
    using System.Collections.Generic;
    using Ixtarex.Engine.TableLoader;

    public class LocalizationIds
    {
        public CharacterType Id { get; set; }
        public string LocId { get; set; }
    }

    public class PhotoIds
    {
        public CharacterType Id { get; set; }
        public string PhotoId { get; set; }
    }

    [Component("DataTables/AlbumPageDataTable", true)]
    public class AlbumPageDataTable : CrmTableComponent, IFastAccess
    {
        public List<LocalizationIds> LocIds { get; private set; }

        public List<PhotoIds> PhotoIds { get; private set; }

        protected override void OnTableRefreshed()
        {
            if (Database != null)
            {
                // A missing table leaves its list null, so readers must check for null; with no
                // Database, both lists keep their earlier values.
                LocIds = GetTable<GenericListTable<LocalizationIds>>("LocIds")?.Table;
                PhotoIds = GetTable<GenericListTable<PhotoIds>>("PhotoIds")?.Table;
            }
        }
    }
}
