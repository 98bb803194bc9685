/*
 * Loads avatar entries from the "Avatar" table and exposes the ones the player may use. Each
 * AvatarData is an inventory item identified by its Id, and its localisation keys are built from
 * that Id.
 */
using System;
using System.Linq;
using Game.Inventories;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace Game.DataTables
{
    using System.Collections.Generic;
    using Ixtarex.Engine.TableLoader;

    public class AvatarData : GenericElement<string>, Items.IInventoryItem
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public AvatarType Type { get; set; }
        public string UIID { get; set; }

        /// <summary>
        /// For Id "Cat" this gives "Items.Cat_Name"; the two description keys follow the same
        /// pattern.
        /// </summary>
        public LocId NameLocId => (LocId)($"Items.{Id}_Name");
        public LocId ShortDescLocId => (LocId)($"Items.{Id}_ShortDesc");
        public LocId LongDescLocId => (LocId)($"Items.{Id}_LongDesc");
        
        public bool Equals(Items.IInventoryItem other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality compares Id only, so entries that differ only in other fields count as
            // equal.
            return Id == other.Id;
        }

        public bool Equals(AvatarData other) => Equals((Items.IInventoryItem)other);
    }

    [Component("DataTables/AvatarDataTable", true)]
    public class AvatarDataTable : CrmTableComponent, IFastAccess
    {
        public List<AvatarData> AvatarDatas { get; private set; }

        public List<AvatarData> EnabledAvatars 
        {
            get
            {
                var inventory = World.GetGlobalComponent<Inventory>();
                // The list is rebuilt on every read: free avatars, plus those found as keys in the
                // inventory's saved items.
                return AvatarDatas.Where(a => a.Type == AvatarType.Free || inventory.SaveData.Items.TryGetValue(a, out _)).ToList();
            }
        }

        protected override void OnTableRefreshed()
        {
            AvatarDatas = GetTable<GenericListTable<AvatarData>>("Avatar").Table;
        }
    }
}
