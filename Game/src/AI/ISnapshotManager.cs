/*
 * Records a snapshot per action and saves or loads the recorded snapshots through streams.
 */
using System.IO;

namespace Game.AI
{
    public interface ISnapshotManager
    {
        void CreateSnapshot(IAIAction action);
        void SaveSnapshots(Stream stream);
        void LoadSnapshots(Stream stream);
    }
}
