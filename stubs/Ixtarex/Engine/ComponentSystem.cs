// Stand-in for the Ixtarex engine's ComponentSystem (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public enum ComponentSystemCreationMode
	{
		DEFAULT,
		Default = DEFAULT,
		Type,
		Off,
		PASSIVE,
		SpawnInGlobalScene,
		Synced,
		UI,
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ComponentSystemAttribute : Attribute
	{
		public ComponentSystemAttribute(ComponentSystemCreationMode mode = ComponentSystemCreationMode.DEFAULT)
		{
			Mode = mode;
		}

		public ComponentSystemCreationMode Mode { get; }
	}

	public class ComponentSystem : Component
	{
		protected virtual Type ObservedType => null;

		protected virtual void OnComponentAdded(Component component, ComponentGroup group) { }
		protected virtual void OnComponentRemoved(Component component, ComponentGroup group) { }

		private ComponentGroup group;

		internal override void OnEngineStart()
		{
			var type = ObservedType;
			if (type == null || World == null)
				return;
			group = World.GetGroup(type);
			group.ComponentAdded += Group_ComponentAdded;
			group.ComponentRemoved += Group_ComponentRemoved;
			foreach (var c in group.Components)
				OnComponentAdded(c, group);
		}

		internal override void OnEngineStop()
		{
			if (group == null)
				return;
			group.ComponentAdded -= Group_ComponentAdded;
			group.ComponentRemoved -= Group_ComponentRemoved;
			group = null;
		}

		private void Group_ComponentAdded(Component component, ComponentGroup g) => OnComponentAdded(component, g);
		private void Group_ComponentRemoved(Component component, ComponentGroup g) => OnComponentRemoved(component, g);
	}

	public class ComponentSystem<T> : ComponentSystem where T : class
	{
		protected override Type ObservedType => typeof(T);

		protected override void OnComponentAdded(Component component, ComponentGroup group)
		{
			if (component is T t)
				OnComponentAdded(t, group);
		}

		protected override void OnComponentRemoved(Component component, ComponentGroup group)
		{
			if (component is T t)
				OnComponentRemoved(t, group);
		}

		protected virtual void OnComponentAdded(T component, ComponentGroup group) { }
		protected virtual void OnComponentRemoved(T component, ComponentGroup group) { }
	}
}
