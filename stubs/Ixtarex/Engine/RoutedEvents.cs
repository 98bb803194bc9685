// Stand-in for the Ixtarex engine's routed (bubbling) scene events (native engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public class RoutedEventArgs : EventArgs
	{
		public bool Handled { get; set; }
		public IRoutedEventNode Source { get; internal set; }
	}

	public delegate void RoutedEventHandler<T>(IRoutedEventNode sender, T args) where T : RoutedEventArgs;

	public class RoutedEvent<T> where T : RoutedEventArgs
	{
		public RoutedEvent(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public interface IRoutedEventNode
	{
		IRoutedEventNode Parent { get; }
		IRoutedEventNodeHandlers GetRoutedEventNodeHandlers(bool create);
	}

	public interface IRoutedEventNodeHandlers
	{
		void Add(object routedEvent, Delegate handler);
		void Remove(object routedEvent, Delegate handler);
		Delegate Get(object routedEvent);
	}

	public class RoutedEventNodeHandlers : IRoutedEventNodeHandlers
	{
		private readonly Dictionary<object, Delegate> handlers = new Dictionary<object, Delegate>();

		public void Add(object routedEvent, Delegate handler)
		{
			handlers.TryGetValue(routedEvent, out var existing);
			handlers[routedEvent] = Delegate.Combine(existing, handler);
		}

		public void Remove(object routedEvent, Delegate handler)
		{
			if (!handlers.TryGetValue(routedEvent, out var existing))
				return;
			var remaining = Delegate.Remove(existing, handler);
			if (remaining == null)
				handlers.Remove(routedEvent);
			else
				handlers[routedEvent] = remaining;
		}

		public Delegate Get(object routedEvent) => handlers.TryGetValue(routedEvent, out var handler) ? handler : null;
	}

	public static class RoutedEvents
	{
		public static void AddHandler<T>(IRoutedEventNode node, RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
		{
			node.GetRoutedEventNodeHandlers(true).Add(routedEvent, handler);
		}

		public static void RemoveHandler<T>(IRoutedEventNode node, RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
		{
			node.GetRoutedEventNodeHandlers(false)?.Remove(routedEvent, handler);
		}

		public static void RaiseEvent<T>(IRoutedEventNode node, RoutedEvent<T> routedEvent, T args) where T : RoutedEventArgs
		{
			args.Source = node;
			for (var current = node; current != null && !args.Handled; current = current.Parent)
				(current.GetRoutedEventNodeHandlers(false)?.Get(routedEvent) as RoutedEventHandler<T>)?.Invoke(current, args);
		}
	}
}
