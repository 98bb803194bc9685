namespace Game.PostProgress
{
    public enum PostProgressState
    {
        None,
        Unknown,
        Started,
        Learned
    }
}
