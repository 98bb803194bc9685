// Stand-in for the Ixtarex engine's small scene interfaces (native engine library absent).
using System;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public interface INativeReference
	{
		IntPtr Self { get; }
	}

	public interface ISystem
	{
		void OnCreate();
		void OnUpdate(double dt);
		void OnDestroy();
	}

	public interface IGameNode
	{
		string Name { get; set; }
		GameObject ParentNode { get; }
	}

	public interface ITraversable<T>
	{
	}

	public interface ILockable
	{
		bool Locked { get; }
		event EventHandler LockedChanged;
	}

	public interface IVolatileObject
	{
		event ValueChangedEventHandler<object> ReferenceChanged;
		void OnReferenceChanged(object newReference);
	}

	public interface IEngineFriendObject
	{
		void AttachComponent(Component component);
		void DetachComponent(Component component);
	}

	public interface IEngineFriendComponent
	{
		void Attach();
		void Detach();
	}

	public interface IGameObjectCollectionObserver
	{
		void OnItemAdded(ObservableGameObjectCollection sender, GameObject item, int index);
		void OnItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index);
		void OnBeforeItemAdded(ObservableGameObjectCollection sender, GameObject item, int index);
		void OnBeforeItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index);
	}

	public interface IComponentCollectionObserver
	{
		void OnItemAdded(ObservableComponentCollection sender, Component item, int index);
		void OnItemRemoved(ObservableComponentCollection sender, Component item, int index);
		void OnBeforeItemAdded(ObservableComponentCollection sender, Component item, int index);
		void OnBeforeItemRemoved(ObservableComponentCollection sender, Component item, int index);
	}
}
