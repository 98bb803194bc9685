/*
 * Null-tolerant helpers that attach or detach a PropertyChanged handler on a component. They do
 * nothing when either the component or the handler is null.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
	public static class ComponentExtension
	{
		public static void SubscribePropertyChanged(this Component component, Component.PropertyChangedDelegate method)
		{
			if (component == null || method == null)
				return;

			component.PropertyChanged += method;
		}

		public static void UnsubscribePropertyChanged(this Component component, Component.PropertyChangedDelegate method)
		{
			if (component == null || method == null)
				return;

			component.PropertyChanged -= method;
		}
	}
}
