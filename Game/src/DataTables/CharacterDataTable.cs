/*
 * Loads the character, IP, character pool and skill tables on each table refresh, checks the
 * skills for missing template names, then raises OnRefreshed. CharacterData rows double as
 * inventory items identified by Id, and they reach back into the globally registered
 * CharacterDataTable to find their skill. ClassTable<T> is a separate table type: instead of
 * collecting rows, it writes each row's value onto the public field or property of a single T
 * instance whose name matches the row's Id, and it uses that same Id to choose the type each row
 * is read as.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.DataTables.Skills;
using Game.Inventories;
using Game.Items;
using Game.Rewards;
using Game.Utils;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;

namespace Game.DataTables
{
    public class CharacterData : GenericElement<string>, IInventoryItem, IReward, IEquatable<IInventoryItem>
    {
        public bool Enabled { get; set; } = true;
        public string Id { get; set; }
        public string Mesh { get; set; }
        public string SkillId { get; set; }
        public string IPId { get; set; }
        public CharacterType CharacterType { get; set; }
        public int UnlockLevel { get; set; }
        public int CompensationGoldValue { get; set; }
        public string SkillChargeSpeed { get; set; }
        public List<string> EncourageTexts1 { get; set; } = new List<string>();
        public List<string> EncourageTexts2 { get; set; } = new List<string>();
        public List<string> EncourageTexts3 { get; set; } = new List<string>();
        public List<string> EncourageTexts4 { get; set; } = new List<string>();
        public LocId NameLocId => "Characters." + Id;
        public LocId ShortDescLocId => "Characters.ShortDesc." + Id;
        public LocId LongDescLocId => "Characters.LongDesc." + Id;
        /// <summary>
        /// Empty string when no loaded skill has this SkillId.
        /// </summary>
        public string UI_SkillType => FindSkillData()?.UI_SkillType ?? "";

        public string Island { get; set; }
        public int UnlockOrder { get; set; }
        
        public string TLE { get; set; }

        /// <summary>
        /// Linear search over the global table's Skills, so that table must have been refreshed
        /// first; with duplicate Ids, the row from the earlier table in LoadSkillTables wins.
        /// </summary>
        public SkillData FindSkillData()
        {
            CharacterDataTable characterDataTable = GameApplication.Instance.World.GetGlobalComponent<CharacterDataTable>();
            return characterDataTable.Skills.FirstOrDefault(skillData => skillData.Id == SkillId);
        }

        public bool IsUnlockedIn(Inventory inventory)
        {
            // An inventory entry with a count of 0 still counts as locked.
            return inventory.Items.TryGetValue(this, out Pint count) && count > 0;
        }

        public override string ToString() => Id + " (" + IPId + ")";

		/// <summary>
		/// Equality and the hash rest on Id alone, so any IInventoryItem with the same Id finds
		/// this character in an inventory dictionary.
		/// </summary>
		public bool Equals(IInventoryItem other)
		{
			if (other == null)
			{
				return false;
			}
			return this.Id == other.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public string GetMesh(bool useKeychain)
		{
			// Replaces every ".tx" with "_keychain.tx", e.g. "hero.tx" becomes "hero_keychain.tx".
			return useKeychain ? Mesh.Replace(".tx", "_keychain.tx") : Mesh;
		}
    }

    public class IPData : GenericElement<string>
    {
        public string Id { get; set; }
    }

    public class CharacterPoolData
    {
        public string CharacterId { get; set; }
    }

    [Component("DataTables/CharacterDataTable", true)]
    public class CharacterDataTable : CrmTableComponent
    {
        /// <summary>
        /// Any database table whose name ends in this suffix, such as "starter_pool", is loaded as
        /// a character pool.
        /// </summary>
        internal const string poolNameSuffix = "_pool";
        private  const string pagesTableName = "Pages";

        public Dictionary<string, CharacterData> Characters { get; private set; }
        public IEnumerable<CharacterData> EnabledCharacters
        {
            get
            {
                Inventory inventory = World.GetGlobalComponent<Inventory>();

                // Gift characters appear only if the inventory save data has an entry for them,
                // whatever its count; other types need only Enabled. The filter runs again on each
                // enumeration.
                return Characters.Values.Where(ch => ch.Enabled && (ch.CharacterType != CharacterType.Gift || inventory.SaveData.Items.TryGetValue(ch, out Pint _)));
            }
        }
		public IEnumerable<CharacterData> EventCharacters
	    {
		    get
		    {
				return EnabledCharacters.Where(c => !string.IsNullOrEmpty(c.TLE));
		    }
	    }

        public Dictionary<string, List<CharacterPoolData>> CharacterPools { get; private set; }
        public IReadOnlyDictionary<string, IPData> IPs { get; private set; }
        
        public List<SkillData> Skills { get; private set; }
        public SkillChargeData SkillChargeData { get; private set; }

        public event Action OnRefreshed;

        protected override void OnTableRefreshed()
        {
            // Without a database the earlier data is kept, but validation and the event still run.
            if (Database != null)
            {
                Characters = GetTable<GenericTable<string, CharacterData>>("Characters").Table;

                CharacterPools = new Dictionary<string, List<CharacterPoolData>>();
                foreach (string name in Database.Tables.Keys.Where(IsCharacterPool))
                    CharacterPools[name] = GetTable<GenericListTable<CharacterPoolData>>(name).Table;
                
                IPs = GetTable<GenericTable<string, IPData>>("IPs").Table;
                
                Skills = LoadSkillTables();
                
                SkillChargeData = LoadSkillChargeData();
                LoadSkillChargeData();
            }

            Validate();
            OnRefreshed?.Invoke();
        }
        
        
        private List<SkillData> LoadSkillTables()
        {
            // The six tables are concatenated in this order into one list, so Skills holds every
            // typed skill row behind the SkillData base type.
            var skillTables = new IEnumerable<SkillData>[]
            {
                LoadSkillTable<GenerateTileSkillData>("GenerateTileSkills"), 
                LoadSkillTable<PaintSkillData>("PaintSkills"),
                LoadSkillTable<PopSkillData>("PopSkills"),
                LoadSkillTable<ColorClearSkillData>("ColorClearSkills"),
                LoadSkillTable<SeekerSkillData>("SeekerSkills"),
                LoadSkillTable<ShuffleSkillData>("ShuffleSkills")
            };
            
            return skillTables.SelectMany(table => table).ToList();
        }
        
        private IEnumerable<TSkillData> LoadSkillTable<TSkillData>(string tableName)
            where TSkillData : SkillData
        {
            return GetTable<GenericTypedListTable<TSkillData>>(tableName).List;
        }
        
        private SkillChargeData LoadSkillChargeData()
        {
            SkillChargeData skillChargeData = new SkillChargeData();
            // Each chart is keyed through ToDictionary by its ChargeSpeed or PowerUp column, so a
            // repeated key in a table makes the load throw.
            skillChargeData.PopBallsSkillChargeSpeeds = GetTable<GenericListTable<SkillChargeData.ChargeSpeedMultiplierData>>("PopBallsSkillChargeSpeeds").Table
                .ToDictionary(e => e.ChargeSpeed, e => e);
            skillChargeData.PowerUpChargeSpeeds = GetTable<GenericListTable<SkillChargeData.ChargeSpeedMultiplierData>>("PowerUpChargeSpeeds").Table
                .ToDictionary(e => e.ChargeSpeed, e => e);
            skillChargeData.SkillChargePowerUpScore = GetTable<GenericListTable<SkillChargeData.PowerupChargeScoreData>>("SkillChargePowerUpScore").Table
                .ToDictionary(e => e.PowerUp, e => e);
            return skillChargeData;
        }

        /// <summary>
        /// ColorClear skills are exempt; every other skill with a blank or whitespace TemplateName
        /// produces a warning, and nothing is logged when Log is null.
        /// </summary>
        private void Validate()
        {
            foreach (SkillData skillData in Skills)
            {
                if (skillData is ColorClearSkillData)
                    continue;

                Log?.WarningWhen(string.IsNullOrWhiteSpace(skillData.TemplateName), "TemplateName is empty for " + skillData.Id);
            }
        }

        public bool IsCharacterPool(string name) => name.EndsWith(poolNameSuffix);
    }

    public class ClassTable<T> : TableBase where T : class, new()
    {
        private abstract class Row
        {
            public string Id { get; set; }

            public abstract object ObjectValue { get; }
        }
        private class Row<V> : Row
        {
            public V Value { get; set; }

            public override object ObjectValue => Value;
        }

        private readonly List<FieldOrPropertyInfo> properties;

        /// <summary>
        /// The one instance every row writes into; Clear resets it in place rather than replacing
        /// it.
        /// </summary>
        public T Table { get; } = new T();

        public ClassTable() : base(true)
        {
            var type = typeof(T);
            properties = type.GetFieldsOrProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty).ToList();
        }

        public override void AddElement(object element)
        {
            // Rows whose Id names no public member are dropped without error.
            var row = (Row)element;
            var property = properties.FirstOrDefault(p => p.Name == row.Id);
            if (property == null)
                return;

            property.SetValue(Table, row.ObjectValue);
        }

        public override void Clear()
        {
            foreach (var property in properties)
            {
                var propertyType = property.FieldOrPropertyType;
                // Value-type members return to their default, e.g. 0 for an int or false for a
                // bool; reference members become null.
                var value = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
                property.SetValue(Table, value);
            }
        }

        public override Type GetElementType(string typeName)
        {
            Type rowType = null;
            Type valueType = properties.FirstOrDefault(p => p.Name == typeName)?.FieldOrPropertyType;
            if (valueType != null)
            {
                // Row<V> is nested in the generic ClassTable<T>, so its open type takes T first
                // and V second; a name that matches no member yields null.
                rowType = typeof(Row<>).MakeGenericType(new Type[] { typeof(T), valueType });
            }
            return rowType;
        }

        /// <summary>
        /// Names the Id column as the one that picks each row's type, which pairs with
        /// GetElementType looking up a member by that name.
        /// </summary>
        public override int GetElementTypeColumnIndex(Ixtarex.Engine.Database.Table table)
        {
            return table.GetFieldIndex(nameof(Row.Id));
        }
    }
}
