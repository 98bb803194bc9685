//This file is generated, do not change manually

namespace Ixtarex.Engine
{
	/// <summary>
	/// Holds no state and declares no native entry points; the interop declarations live on each
	/// collider class instead.
	/// </summary>
	public class NativeBox2DDll  
	{
		public NativeBox2DDll ()
		{
		}
	
	}
}
