/*
 * One weighted entry naming a reward, read-only outside the class.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.RandomBooster
{
    public class RandomBoosterData
    {
        public string Reward { get; private set; }
        public float  Weight { get; private set; }
    }
}
