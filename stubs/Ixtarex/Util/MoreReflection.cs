// Stand-in for the Ixtarex reflection helpers (engine library absent).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Util
{
	public static class MoreReflection
	{
		static readonly ConcurrentDictionary<(MemberInfo, Type, bool), object> attributeCache = new ConcurrentDictionary<(MemberInfo, Type, bool), object>();

		public static Type GetType(string typeName)
		{
			var type = Type.GetType(typeName, false);
			if (type != null)
				return type;
			var simpleName = typeName.Split(',')[0].Trim();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(simpleName, false);
				if (type != null)
					return type;
			}
			return null;
		}

		public static string Intern(string s) => s == null ? null : string.Intern(s);

		public static IEnumerable<CustomAttributeData> CustomAttributes(Type type) => type.CustomAttributes;

		public static bool IsValueType(Type type) => type.IsValueType;
		public static bool IsAbstract(Type type) => type.IsAbstract;
		public static bool ImplementsInterface(Type type, Type interfaceType) => interfaceType.IsAssignableFrom(type) && type != interfaceType;

		public static bool InheritsFrom(this Type type, Type baseType) => baseType.IsAssignableFrom(type) && type != baseType;

		public static IEnumerable<Assembly> GetApplicationAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !IsFrameworkAssembly(a.GetName().Name));
		}

		static bool IsFrameworkAssembly(string name)
		{
			return name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal)
				|| name.StartsWith("Microsoft", StringComparison.Ordinal) || name.StartsWith("Newtonsoft", StringComparison.Ordinal);
		}

		public static IEnumerable<FieldOrPropertyInfo> GetFieldsOrProperties(this Type type, BindingFlags flags)
		{
			foreach (var field in type.GetFields(flags))
				yield return new FieldOrPropertyInfo(field);
			foreach (var property in type.GetProperties(flags))
				if (property.GetIndexParameters().Length == 0)
					yield return new FieldOrPropertyInfo(property);
		}

		public static FieldOrPropertyInfo GetFieldOrProperty(this Type type, string name, BindingFlags flags)
		{
			MemberInfo member = type.GetField(name, flags);
			if (member == null)
			{
				try { member = type.GetProperty(name, flags); }
				catch (AmbiguousMatchException) { member = type.GetProperties(flags).First(p => p.Name == name); }
			}
			return member == null ? null : new FieldOrPropertyInfo(member);
		}

		public static T[] GetCachedAttributes<T>(this MemberInfo member, bool inherit) where T : Attribute
		{
			return (T[])attributeCache.GetOrAdd((member, typeof(T), inherit), key => key.Item1.GetCustomAttributes(typeof(T), key.Item3).Cast<T>().ToArray());
		}
	}
}
