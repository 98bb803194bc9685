using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	/// <summary>
	/// LevelSelectorButton is a class used by /DesignFilesLibrary/UI/LevelSelector.fla.
	/// It represents a level selector from the Level Selector UI.
	/// It allows the player to navigate to a specified level
	/// </summary>
	public class LevelSelectorButton : UIButton, Ixtarex.Aspects.IFastAccess
	{
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#region Constructors

		public LevelSelectorButton()
		{
		}

		#endregion Constructors

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level 0 means a field declared on this class. It has none, so the token is ignored;
			// any other level goes one step down to the base.
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else {
				int i = token;
			}
		}

		/// <summary>
		/// Returns null for level 0, since this class declares no fields of its own.
		/// </summary>
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			int i;
			object ret = default;
			if (level != 0)
				ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			else
				i = token;
			return ret;
		}

		/// <summary>
		/// Resolves a field name to a token for this level. Level 0 keeps its token, and deeper
		/// levels add the level in the top byte. A name unknown here goes to UIButton with level
		/// plus one.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gbp(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			// The map is built lazily on first call. Synchronized keeps two threads from building
			// it at once.
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UIButton.gec(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}

	}
}
