// Stand-in for the Ixtarex engine's indexed-list item event delegate (engine library absent).
namespace Ixtarex.Collections
{
    public delegate void IndexedListItemDelegate<T>(IndexedListItemArgs<T> args);
}
