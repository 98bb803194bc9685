/*
 * Delays creating the CollectObserver until the Level raises OnLevelLoaded, then adds it on a new
 * child object of the tiles parent. Each EnsureInstance call returns early if an observer exists
 * or one is already pending.
 */
using Ixtarex.Engine;

namespace Game.Scripts.Lamp
{
    public class CollectObserverCreator
    {
        /// <summary>
        /// Static so that separate creator objects, one per Lamp, share the pending state and
        /// subscribe only once.
        /// </summary>
        private static bool isCreatingInstance = false;
        
        private GameObject ParentGameObject => Level.TilesParentObj;
        private Level Level => World.GetGlobalComponent<Level>();
        private World World => GameApplication.Instance.World;
        
        private static string CreateName => "LampDestroyObserver";
        
        public void EnsureInstance()
        {
            bool instnaceAlreadyExist = CollectObserver.Instance != null;
            if (instnaceAlreadyExist)
            {
                return;
            }

            bool alreadyCreatingInstance = isCreatingInstance;
            if (alreadyCreatingInstance)
            {
                return;
            }

            StartCreateInstanceOnLevelLoaded();
        }
        
        private void StartCreateInstanceOnLevelLoaded()
        {
            isCreatingInstance = true;
            Level.OnLevelLoaded += CreateInstance;
            // Subscribed after CreateInstance, so on the next level load the observer is created
            // first. This handler then unsubscribes both, which makes the creation one-shot.
            Level.OnLevelLoaded += StopCreateInstanceOnLevelLoaded;
        }

        private void StopCreateInstanceOnLevelLoaded()
        {
            isCreatingInstance = false;
            Level.OnLevelLoaded -= CreateInstance;
            Level.OnLevelLoaded -= StopCreateInstanceOnLevelLoaded;
        }

        private void CreateInstance()
        {
            GameObject observerGO = ParentGameObject.AddGameObject(null, CreateName);
            CollectObserver collectObserver = observerGO.AddComponent<CollectObserver>();
        }
    }
}
