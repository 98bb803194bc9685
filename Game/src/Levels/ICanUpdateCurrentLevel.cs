namespace Game.Levels
{
    /// <summary>
    /// Contract for an object that can refresh the current level on request.
    /// </summary>
    public interface ICanUpdateCurrentLevel
    {
        void UpdateCurrentLevel();
    }
}
