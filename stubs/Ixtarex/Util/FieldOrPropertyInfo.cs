// Stand-in for the Ixtarex field-or-property reflection wrapper (engine library absent).
using System;
using System.Reflection;

namespace Ixtarex.Util
{
	public class FieldOrPropertyInfo
	{
		public MemberInfo MemberInfo { get; }

		public FieldOrPropertyInfo(MemberInfo member)
		{
			if (!(member is FieldInfo) && !(member is PropertyInfo))
				throw new ArgumentException("Field or property expected", nameof(member));
			MemberInfo = member;
		}

		public string Name => MemberInfo.Name;
		public Type DeclaringType => MemberInfo.DeclaringType;
		public Type FieldOrPropertyType => MemberInfo is FieldInfo f ? f.FieldType : ((PropertyInfo)MemberInfo).PropertyType;
		public bool CanRead => MemberInfo is FieldInfo || ((PropertyInfo)MemberInfo).CanRead;
		public bool CanWrite => MemberInfo is FieldInfo f ? !f.IsInitOnly : ((PropertyInfo)MemberInfo).CanWrite;

		public object GetValue(object instance) => MemberInfo is FieldInfo f ? f.GetValue(instance) : ((PropertyInfo)MemberInfo).GetValue(instance);

		public void SetValue(object instance, object value)
		{
			if (MemberInfo is FieldInfo f) f.SetValue(instance, value);
			else ((PropertyInfo)MemberInfo).SetValue(instance, value);
		}

		public override string ToString() => MemberInfo.ToString();
	}
}
