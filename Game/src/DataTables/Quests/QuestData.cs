/*
 * Common base for quest table rows: an id, a reward with its amount, and a numeric tracking id
 * shared by every quest kind.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Quests
{
    public abstract class QuestData : GenericElement<string>
    {
        public string Id             { get; set; }
        public string Reward         { get; set; }
        public int    RewardAmount   { get; set; }
        public int    TrackingID     { get; set; }
    }
}
