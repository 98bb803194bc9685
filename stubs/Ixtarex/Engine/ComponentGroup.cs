// Stand-in for the Ixtarex engine's ComponentGroup (native engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	[Flags]
	public enum ComponentGroupOptions
	{
		Default = 0,
		InCurrentWorld = 1,
		Inclusive = 2,
		OnlyRunning = 4,
		Ordered = 8,
		Update = 16,
	}

	public delegate void ComponentGroupEventHandler(Component component, ComponentGroup group);

	public abstract class ComponentGroup
	{
		private readonly List<Component> components = new List<Component>();

		internal ComponentGroup(Type type)
		{
			Type = type;
		}

		public Type Type { get; }

		public IEnumerable<Component> Components => components.ToArray();

		public int Count => components.Count;

		public event ComponentGroupEventHandler ComponentAdded;
		public event ComponentGroupEventHandler ComponentRemoved;

		internal void Add(Component component)
		{
			if (components.Contains(component))
				return;
			components.Add(component);
			ComponentAdded?.Invoke(component, this);
		}

		internal void Remove(Component component)
		{
			if (components.Remove(component))
				ComponentRemoved?.Invoke(component, this);
		}
	}

	public class ComponentGroup<T> : ComponentGroup where T : class
	{
		internal ComponentGroup() : base(typeof(T)) { }

		public IEnumerable<T> Items
		{
			get
			{
				foreach (var component in Components)
					if (component is T t)
						yield return t;
			}
		}
	}
}
