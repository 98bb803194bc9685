// Stand-in for the Ixtarex engine's object rename mode (engine library absent).
namespace Ixtarex.Templates
{
    public enum RenameMode
    {
        Default,
        NoRename,
        IncrementSmallest,
        Guid,
        Cascade,
        BeforeClone
    }
}
