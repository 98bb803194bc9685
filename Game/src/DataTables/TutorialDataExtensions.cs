/*
 * Static holder for extension methods; it declares no members yet.
 */
namespace Game.DataTables
{
    public static class TutorialDataExtensions
    {
    }
}
