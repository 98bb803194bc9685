/*
 * Builds a name map of the database tables that have a field for every public property of the
 * given type. Keys and values are both table names, added in sorted order after a "(None)" entry
 * that maps to an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using static Ixtarex.Engine.Database;

namespace Game.Utils
{
    public static class TableComponentExtension
    {
        public static Dictionary<string, string> GetTableValues(this TableComponent tableComponent, System.Type type)
        {
            var names = new Dictionary<string, string>();
            // With no database attached, the map is returned empty, without the "(None)" entry.
            if (tableComponent.Database != null)
            {
                names["(None)"] = "";
                foreach (string name in from x in tableComponent.Database.Tables.Keys orderby x select x)
                {
                    Table table = tableComponent.Database.Tables[name];
                    // A type with no public properties matches every table.
                    if (type.GetProperties().All(prop => table.GetFieldIndex(prop.Name) >= 0))
                    {
                        names[name] = name;
                    }
                }
            }

            return names;
        }
    }
}
