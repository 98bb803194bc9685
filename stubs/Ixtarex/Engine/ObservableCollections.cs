// Stand-in for the Ixtarex engine's observable scene collections (native engine library absent).
namespace Ixtarex.Engine
{
	public abstract class ObservableGameObjectCollection
	{
		private readonly IGameObjectCollectionObserver observer;

		protected ObservableGameObjectCollection() { }

		protected ObservableGameObjectCollection(IGameObjectCollectionObserver observer)
		{
			this.observer = observer;
		}

		protected virtual void OnItemAdded(GameObject item, int index) => observer?.OnItemAdded(this, item, index);
		protected virtual void OnItemRemoved(GameObject item, int index) => observer?.OnItemRemoved(this, item, index);
		protected virtual void OnBeforeItemAdded(GameObject item, int index) => observer?.OnBeforeItemAdded(this, item, index);
		protected virtual void OnBeforeItemRemoved(GameObject item, int index) => observer?.OnBeforeItemRemoved(this, item, index);
	}

	public abstract class ObservableComponentCollection
	{
		private readonly IComponentCollectionObserver observer;

		protected ObservableComponentCollection() { }

		protected ObservableComponentCollection(IComponentCollectionObserver observer)
		{
			this.observer = observer;
		}

		protected virtual void OnItemAdded(Component item, int index) => observer?.OnItemAdded(this, item, index);
		protected virtual void OnItemRemoved(Component item, int index) => observer?.OnItemRemoved(this, item, index);
		protected virtual void OnBeforeItemAdded(Component item, int index) => observer?.OnBeforeItemAdded(this, item, index);
		protected virtual void OnBeforeItemRemoved(Component item, int index) => observer?.OnBeforeItemRemoved(this, item, index);
	}
}
