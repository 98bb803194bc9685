// Stand-in for missing SWF symbols (the movie's art is absent): a child that the game's code looks up by name or index and
// that the movie would hold is a blank placeholder of the type the code takes it as (its cast after the lookup), else a MovieClip.
using System;
using System.Diagnostics;
using System.Reflection;

namespace Ixtarex.Engine.UI.Flash.Display
{
	internal static class SymbolPlaceholder
	{
		const byte kCall = 0x28, kCallVirt = 0x6F, kIsInst = 0x75, kCastClass = 0x74;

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
				parent.AddChild(child);
				return child;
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
