/*
 * A Control that declares the EHeartRefill enum and otherwise only the IFastAccess members. These
 * members hold no fields and pass every nonzero-level access and every key lookup up to Control.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;

namespace UserInterface.MovieClips
{
	public class OutOfLivesHeartRefill : Control, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// A public nested enum with two values, Life and TLELife. Outside this class it is named
		/// as OutOfLivesHeartRefill.EHeartRefill.
		/// </summary>
		public enum EHeartRefill { Life, TLELife }

		/// <summary>
		/// Created empty by gcc and never filled.
		/// </summary>
		static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#region Constructors
		
		public OutOfLivesHeartRefill()
		{
		}
		
		#endregion Constructors
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Forwards to the base with level lowered by one. A level-zero write is not stored.
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else {
				int i = token;
			}
		}
		
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			int i;
			// Null at level zero.
			object ret = default;
			if (level != 0)
				ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			else
				i = token;
			return ret;
		}
		
		/// <summary>
		/// Locks on the type while it creates and reads the map. Every key misses and goes to
		/// Control's lookup with level + 1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gcc(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}

	}

}
