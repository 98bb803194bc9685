// Stand-in for missing SWF symbols (the movie's art is absent): a child that the game's code looks up by name or index and
// that the movie would hold is a blank placeholder of the type the code takes it as (its cast after the lookup), else a MovieClip.
using System;
using System.Diagnostics;
using System.Reflection;

namespace Ixtarex.Engine.UI.Flash.Display
{
	internal static class SymbolPlaceholder
	{
		const byte kCall = 0x28, kCallVirt = 0x6F, kIsInst = 0x75, kCastClass = 0x74, kLdfld = 0x7B;

		/// <summary>The blank child for a lookup from the game's code; null for the engine's own lookups.</summary>
		public static DisplayObject Create(DisplayObjectContainer parent, string name, Type requested = null)
		{
			// The first frame outside the lookup methods is the caller.
			foreach (var frame in new StackTrace(1, false).GetFrames())
			{
				var method = frame.GetMethod();
				if (method == null || method.DeclaringType == typeof(DisplayObjectContainer))
					continue;
				if (method.DeclaringType?.Assembly == typeof(DisplayObject).Assembly)
					return null;
				var type = requested ?? CastAfterCall(method, frame.GetILOffset()) ?? typeof(MovieClip);
				if (!typeof(DisplayObject).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
					type = typeof(MovieClip);
				var child = DisplayObjectContainer.CreateBlank(type) ?? new MovieClip();
				child.Name = name;
				child.OnTimeline = true;
				parent.AddChild(child);
				return child;
			}
			return null;
		}

		/// <summary>
		/// A blank bound to a field gets, in each display-object property that the code creating the field's owner casts
		/// after reading it through that field (owner.field.Property as T), a blank of the type cast to.
		/// </summary>
		public static void CastMembers(FieldInfo field, DisplayObjectContainer blank)
		{
			var creator = Creator();
			var il = creator?.GetMethodBody()?.GetILAsByteArray();
			if (il == null)
				return;
			var generic = creator.IsGenericMethod ? creator.GetGenericArguments() : null;
			var typeArgs = creator.DeclaringType?.IsGenericType == true ? creator.DeclaringType.GetGenericArguments() : null;
			for (int i = 0; i + 15 <= il.Length; i++)
			{
				if (il[i] != kLdfld || (il[i + 5] != kCall && il[i + 5] != kCallVirt) || (il[i + 10] != kIsInst && il[i + 10] != kCastClass))
					continue;
				try
				{
					if (creator.Module.ResolveField(BitConverter.ToInt32(il, i + 1), typeArgs, generic) != field)
						continue;
					var getter = creator.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6), typeArgs, generic);
					var type = creator.Module.ResolveType(BitConverter.ToInt32(il, i + 11), typeArgs, generic);
					var property = getter.Name.StartsWith("get_") ? getter.DeclaringType.GetProperty(getter.Name.Substring(4)) : null;
					if (property == null || !property.CanWrite || !property.PropertyType.IsAssignableFrom(type) || !typeof(DisplayObject).IsAssignableFrom(type))
						continue;
					if (!(property.GetValue(blank) is DisplayObject current) || type.IsInstanceOfType(current) || !(DisplayObjectContainer.CreateBlank(type) is DisplayObject typed))
						continue;
					typed.Name = current.Name;
					typed.OnTimeline = true;
					var parent = current.Parent;
					if (parent != null)
					{
						int index = parent.GetChildIndex(current);
						parent.RemoveChild(current);
						parent.AddChildAt(typed, index);
					}
					property.SetValue(blank, typed);
				}
				catch (ArgumentException)
				{
				}
			}
		}

		// The game's method that creates the display object being set up: the first frame outside the engine and outside
		// display objects' constructors.
		static MethodBase Creator()
		{
			foreach (var frame in new StackTrace(1, false).GetFrames())
			{
				var method = frame.GetMethod();
				var type = method?.DeclaringType;
				if (type == null || type.Assembly == typeof(DisplayObject).Assembly || type.Assembly == typeof(object).Assembly)
					continue;
				if (method.IsConstructor && typeof(DisplayObject).IsAssignableFrom(type))
					continue;
				return method;
			}
			return null;
		}

		// The frame's offset may be its statement's start: the lookup call is the first call at or after it.
		static Type CastAfterCall(MethodBase method, int offset)
		{
			var il = method.GetMethodBody()?.GetILAsByteArray();
			if (il == null || offset < 0)
				return null;
			var generic = method.IsGenericMethod ? method.GetGenericArguments() : null;
			var typeArgs = method.DeclaringType?.IsGenericType == true ? method.DeclaringType.GetGenericArguments() : null;
			for (int i = offset; i + 10 <= il.Length && i < offset + 64; i++)
			{
				if (il[i] != kCall && il[i] != kCallVirt)
					continue;
				try
				{
					var called = method.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1), typeArgs, generic);
					if (called.DeclaringType != typeof(DisplayObjectContainer) || (called.Name != "GetChildByName" && called.Name != "GetChildAt"))
						continue;
					if (il[i + 5] != kIsInst && il[i + 5] != kCastClass)
						return null;
					return method.Module.ResolveType(BitConverter.ToInt32(il, i + 6), typeArgs, generic);
				}
				catch (ArgumentException)
				{
				}
			}
			return null;
		}
	}
}
