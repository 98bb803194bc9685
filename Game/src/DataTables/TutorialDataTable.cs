/*
 * Row types for tutorial tables, each mapping an Id to a level. Enabled on a tutorial row starts
 * true unless it is set.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    public class TutorialData : GenericElement<string>
    {
        public string Id { get; set; }
        public bool Enabled { get; set; } = true;
        public string Level { get; set; }
    }

    public class TutorialOverrideData : GenericElement<string>
    {
        public string Id { get; set; }
        public string Level { get; set; }
    }
}
