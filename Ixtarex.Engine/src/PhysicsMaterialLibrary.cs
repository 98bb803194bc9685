/*
 * Loads physics materials from the Materials sheet of Design/Physics.xls into a dictionary keyed
 * by lower-cased name, and serves them by name with a zero-bounciness, zero-friction default as
 * fallback. Each table refresh rebuilds the dictionary from scratch and then raises
 * OnMaterialsLoaded.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Util;



namespace Ixtarex.Engine
{
    [Component("Physics/PhysicsMaterialLibrary")]
    class PhysicsMaterialLibrary : TableComponent
    {
        public global::PhysicsMaterial defaultMaterial;

        public const string defaultMaterialName = "default";

        public event System.Action OnMaterialsLoaded;

		Dictionary<string,global::PhysicsMaterial> materialDatabase=new Dictionary<string,global::PhysicsMaterial>();
		
		/// <summary>
		/// Lists "default" even when the sheet does not define it; GetMaterial for that name then
		/// returns defaultMaterial.
		/// </summary>
		public IEnumerable<string> KnownMaterials{ 
			get{ 			
				foreach(var s in materialDatabase.Keys) {
					yield return s;
				}
				if(!materialDatabase.ContainsKey(defaultMaterialName)) {
					yield return defaultMaterialName;
				}
			}}

		public PhysicsMaterialLibrary()
        {
            DatabasePath = "Design/Physics.xls";

            defaultMaterial.bounciness = 0f;
            defaultMaterial.friction = 0f;
        }

        public global::PhysicsMaterial GetMaterial(string name)
        {
            // The lookup uses name exactly as given, while stored keys are lower-cased: a sheet
            // row "Rubber" is found by "rubber", and GetMaterial("Rubber") throws
            // KeyNotFoundException like any unknown name.
            if (name == defaultMaterialName && !materialDatabase.ContainsKey(name))
                return defaultMaterial;
            return materialDatabase[name];
        }

        protected override void OnTableRefreshed()
        {
            // With no database loaded, the previous materials stay in place and no event fires.
            if (Database != null)
            {
                materialDatabase.Clear();
                var materialTable = GetTable<TableLoader.GenericTable<string, MaterialEntry>>("Materials");

                foreach (var m in materialTable.Table.Keys)
                {
                    string lowerKey = m.ToLower();
                    var mat = new global::PhysicsMaterial();
                    var entry = materialTable[m];
                    mat.bounciness = entry.Bounciness;
                    mat.friction = entry.Friction;

                    // Add throws if two sheet keys differ only in case, for example "Ice" and
                    // "ice".
                    materialDatabase.Add(lowerKey, mat);
                }
                // Inserts the built-in default only when the sheet lacks a "default" row, so a
                // sheet row of that name takes priority.
                materialDatabase.TryAdd(defaultMaterialName, defaultMaterial);

                if (OnMaterialsLoaded != null)
                    OnMaterialsLoaded();
            }
        }

        public class MaterialEntry : TableLoader.GenericElement<string>
        {
            public string Id { get; set; }
            public float Bounciness { get; set; }
            public float Friction { get; set; }

            [Preserve]
            public MaterialEntry() { }
        }
    }
}
