/*
 * Applies per-language text overrides from "Design/LocalizationOverride.xls" to string tables
 * whenever the localization formatter reports a table change. The handler is attached in OnStart
 * and detached in OnStop. On each change, it reads the override sheet named after the string
 * table's id and writes the rows for that language into the table's string map. A refresh of the
 * workbook clears the formatter's cache.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    [Component("DataTables/LocalizationOverrideDataTable", true)]
    public class LocalizationOverrideDataTable : TableComponent
    {
        /// <summary>
        /// Holds one override row. Language is compared for an exact match with the language code.
        /// </summary>
        public class LocOverride
        {
            public string StringId { get; set; }
            public string Language { get; set; }
            public string Text { get; set; }
        }

        public override void OnStart()
        {
            base.OnStart();
            Ixtarex.Engine.GameApplication.Instance.World.GetGlobalComponent<LocalizationFormatterComponent>().StringTableChanged += OverrideLocalization;
        }

        public override void OnStop()
        {
            base.OnStop();
            // Detaching uses the same method group that OnStart attached.
            Ixtarex.Engine.GameApplication.Instance.World.GetGlobalComponent<LocalizationFormatterComponent>().StringTableChanged -= OverrideLocalization;
        }

        public void Reload()
        {
            try
            {
                DatabasePath = "Design/LocalizationOverride.xls";
            }
            catch (System.IO.FileNotFoundException e)
            {
                // ignored
            }
        }

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();
            
            Ixtarex.Engine.GameApplication.Instance.World.GetGlobalComponent<LocalizationFormatterComponent>().ClearCache();
        }

        private void OverrideLocalization(LanguageInfo lang, StringTable table)
        {
            if (Database == null)
                return;

            // The sheet is chosen by the string table's TableId. A null result means the table
            // gets no overrides.
            List<LocOverride> locOverrides = GetTable<GenericListTable<LocOverride>>(table.TableId)?.Table;

            if (locOverrides != null)
            {
                foreach (LocOverride locOverride in locOverrides.Where(l => l.Language == lang.LanguageCode))
                {
                    AddOrUpdate(table.StringMap, locOverride);
                }
            }
        }

        private void AddOrUpdate(Dictionary<string, string> stringMap, LocOverride locOverride)
        {
            // An override replaces existing text and adds ids that are missing. When rows repeat
            // an id, the last one wins.
            if (stringMap.ContainsKey(locOverride.StringId))
            {
                stringMap[locOverride.StringId] = locOverride.Text;
            }
            else
            {
                stringMap.Add(locOverride.StringId, locOverride.Text);
            }
        }
    }
}
