// Stand-in for the Ixtarex property path reference (engine library absent): resolves "a.b.c" member paths by reflection.
using System;
using System.Reflection;

namespace Ixtarex.Util
{
	public class PropertyReference
	{
		const BindingFlags DefaultFlags = BindingFlags.Instance | BindingFlags.Public;

		public object Root { get; }
		public object Instance { get; private set; }
		public string FullName { get; }
		public string Name { get; }
		public MemberInfo MemberInfo { get; private set; }
		public Type PropertyType { get; private set; }

		public PropertyReference(object instance, string path) : this(instance, path, null, DefaultFlags, null) { }

		public PropertyReference(object instance, string path, object owner, BindingFlags flags, Type expectedType)
		{
			Root = instance;
			FullName = path;
			var parts = (path ?? "").Split('.');
			Name = parts[parts.Length - 1];
			object current = instance;
			for (int i = 0; i < parts.Length && current != null; i++)
			{
				var member = FindMember(current.GetType(), parts[i], flags);
				if (member == null)
					return;
				if (i == parts.Length - 1)
				{
					Instance = current;
					MemberInfo = member;
					PropertyType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
					if (expectedType != null && !expectedType.IsAssignableFrom(PropertyType))
						MemberInfo = null;
				}
				else
				{
					current = Read(member, current);
				}
			}
		}

		static MemberInfo FindMember(Type type, string name, BindingFlags flags)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				MemberInfo member = t.GetField(name, flags | BindingFlags.DeclaredOnly);
				if (member != null) return member;
				try { member = t.GetProperty(name, flags | BindingFlags.DeclaredOnly); }
				catch (AmbiguousMatchException) { member = null; }
				if (member != null && ((PropertyInfo)member).GetIndexParameters().Length == 0) return member;
			}
			return null;
		}

		static object Read(MemberInfo member, object instance) => member is FieldInfo f ? f.GetValue(instance) : ((PropertyInfo)member).GetValue(instance);

		static void Write(MemberInfo member, object instance, object value)
		{
			if (member is FieldInfo f) f.SetValue(instance, value);
			else ((PropertyInfo)member).SetValue(instance, value);
		}

		public object GetValue()
		{
			if (MemberInfo == null) throw new MissingMemberException(Root?.GetType().FullName, FullName);
			return Read(MemberInfo, Instance);
		}

		public void SetValue(object value)
		{
			if (MemberInfo == null) throw new MissingMemberException(Root?.GetType().FullName, FullName);
			Write(MemberInfo, Instance, value);
		}

		public void SetLocalValue(object instance, object value)
		{
			if (MemberInfo == null) throw new MissingMemberException(instance?.GetType().FullName, FullName);
			Write(MemberInfo, instance, value);
		}

		public static object GetLocalValue(object instance, string name) => new PropertyReference(instance, name, null, DefaultFlags | BindingFlags.NonPublic, null).GetValue();

		public static void SetLocalValue(object instance, string name, object value) => new PropertyReference(instance, name, null, DefaultFlags | BindingFlags.NonPublic, null).SetValue(value);

		public override string ToString() => FullName;
	}
}
