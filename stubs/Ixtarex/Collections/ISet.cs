// Stand-in for the Ixtarex engine's untyped set interface (engine library absent).
namespace Ixtarex.Collections
{
    public interface ISet
    {
        bool AddItem(object item);
        bool RemoveItem(object item);
    }
}
