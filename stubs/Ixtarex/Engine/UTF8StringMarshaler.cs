// Stand-in for the missing half of the Ixtarex engine's partial UTF8StringMarshaler (native engine library absent).
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public partial class UTF8StringMarshaler
	{
		public static ICustomMarshaler GetInstance() => GetInstance(null);

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData == IntPtr.Zero)
				return null;
			return Marshal.PtrToStringUTF8(pNativeData);
		}
	}
}
