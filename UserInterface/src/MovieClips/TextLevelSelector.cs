/*
 * A text field with no extra members of its own. The IFastAccess implementation routes
 * nonzero-level reads and writes to the base, and gbq sends every key to UITextField.gff.
 */
using Game;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System.Linq;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	/// <summary>
	/// TextLevelSelector is a class used by /DesignFilesLibrary/UI/LevelSelector.fla.
	/// It represents the text part of the level selector from the Level Selector UI.
	/// It shows the level of the button
	/// </summary>
	public class TextLevelSelector : UITextField, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Created empty in gbq and never filled, so lookups never find a token here.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#region Constructors

		public TextLevelSelector()
		{
		}

		#endregion Constructors

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Each forward to the base lowers level by one. A level-zero write is ignored.
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else {
				int i = token;
			}
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			int i;
			// Left null at level zero.
			object ret = default;
			if (level != 0)
				ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			else
				i = token;
			return ret;
		}

		/// <summary>
		/// Locks on the type for the whole lookup. Since the map is empty, the key always goes to
		/// UITextField.gff with level + 1, adding one for the step up to the base class.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gbq(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UITextField.gff(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}

	}
}
