// Stand-in for the Ixtarex engine's template converters that build GameObjects and Components from templates (native engine library absent).
using System;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	internal class GameObjectConverter : DefaultConverter
	{
		public GameObjectConverter() : base(typeof(GameObject)) { }

		protected override object CreateInstance(Type type, TNode sourceNode, TemplateContext context)
		{
			var world = context["World"] as World ?? (context.CurrentInstance as GameObject)?.World ?? GameApplication.Instance?.World;
			if (world == null)
				return null;
			var options = context["CreateOptions"] is CreateOptions o ? o : CreateOptions.None;
			var name = sourceNode.Name.Name;
			return GameObject.Create(world, null, default(IntPtr), null, string.IsNullOrEmpty(name) ? null : name, null, null,
				(options & CreateOptions.Headless) | CreateOptions.SuspendCreate);
		}
	}

	internal class ComponentConverter : DefaultConverter
	{
		public ComponentConverter() : base(typeof(Component)) { }

		protected override object CreateInstance(Type type, TNode sourceNode, TemplateContext context)
		{
			var owner = context.CurrentInstance as GameObject;
			if (owner == null || type == null || type.IsAbstract)
				return base.CreateInstance(type, sourceNode, context);
			var headless = owner.World.Headless || (GameApplication.Instance?.Args?.Headless ?? false);
			var component = owner.AddComponent(type, headless, Array.Empty<object>());
			var name = sourceNode.Name.Name;
			if (component != null && !string.IsNullOrEmpty(name))
				component.Name = name;
			return component;
		}
	}
}
