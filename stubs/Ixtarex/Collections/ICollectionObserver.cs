// Stand-in for the Ixtarex engine's collection observer interface (engine library absent).
namespace Ixtarex.Collections
{
    public interface ICollectionObserver<T>
    {
        void OnItemAdded(object sender, T item, int index);
        void OnItemRemoved(object sender, T item, int index);
        void OnBeforeItemAdded(object sender, T item, int index);
        void OnBeforeItemRemoved(object sender, T item, int index);
    }
}
