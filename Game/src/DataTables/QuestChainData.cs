/*
 * Describes one quest chain row: an Id plus ten quest slots. Quests gathers the slots into an
 * array in slot order, from 01 to 10.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    public class QuestChainData : GenericElement<string>
    {
        public string Id { get; set; }
        public string Quest01 { get; set; }
        public string Quest02 { get; set; }
        public string Quest03 { get; set; }
        public string Quest04 { get; set; }
        public string Quest05 { get; set; }
        public string Quest06 { get; set; }
        public string Quest07 { get; set; }
        public string Quest08 { get; set; }
        public string Quest09 { get; set; }
        public string Quest10 { get; set; }

        /// <summary>
        /// Builds a new ten-element array on every read. A slot the loader left unset shows up as a
        /// null entry.
        /// </summary>
        public string[] Quests { get => new[] {
            Quest01, Quest02, Quest03, Quest04, Quest05, 
            Quest06, Quest07, Quest08, Quest09, Quest10}; }
    }
}
