/*
 * Gates critter spawning from one spawner tile with a turn counter that the spawner master
 * advances around each spawning pass. OnSpawnerStarted zeroes the counter once it reaches
 * NumberOfTurnsForSpawning, SpawnCritter only instantiates while it is below 1, and OnSpawnerEnded
 * increments it afterwards.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;

namespace Game.Scripts.Critter
{
    [Component("Scripts/CritterSpawner", false)]
    public class CritterSpawner : Component
    {
        public int CritterToSpawnEachTurn { get; set; }

        public int NumberOfTurnsForSpawning { get; set; }

        public string CritterTemplateName { get; set; }

        Tile spawnerTile;
        Level level;

        private int currentNumberOfTurns;

        public override void OnStart()
        {
            currentNumberOfTurns = 1;
            spawnerTile = this.GetComponent<Tile>();
            level = World.GetGlobalComponent<Level>();
        }

        public async Task<bool> SpawnCritter(int crittersOnStage)
        {
            // Spawns only when the gate is open, the stage holds fewer critters than this
            // spawner's quota, and at least one available ball is a proper critter tile. For
            // example, with NumberOfTurnsForSpawning 3 the counter runs 1, 2, 3, is zeroed to
            // allow a spawn, then ends back at 1.
            if (!(currentNumberOfTurns < 1 && crittersOnStage < CritterToSpawnEachTurn) ||
                !level.AvailableBalls.Any(t => CritterUtil.ProperCritterTile(t)))
            {
                return false;
            }

            var critter = GameObject.AddGameObjectFromFile(CritterTemplateName).GetComponent<Critter>();
            critter.EnableCritter(false);
            critter.CritterJump();
            await Task.Delay(100); //delay for jumping the critter
            return true;
        }

        internal void OnSpawnerStarted(int crittersOnStage)
        {
            if (currentNumberOfTurns >= NumberOfTurnsForSpawning)
            {
                currentNumberOfTurns = 0;
            }
        }

        internal void OnSpawnerEnded(int crittersOnStage)
        {
            currentNumberOfTurns++;

            if (crittersOnStage >= CritterToSpawnEachTurn)
            {
                currentNumberOfTurns = 1;
            }
        }
    }
}
