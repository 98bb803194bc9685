/*
 * Starts a camera shake from a named clip at a given time scale, or stops it.
 */
namespace Game.Components
{
    internal interface ICameraShake
    {
        void StartShake(string clipName, float timeScale);
        void StopShake();
    }
}
