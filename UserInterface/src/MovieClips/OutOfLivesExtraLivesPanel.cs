/*
 * A Control holding three named children: the new-life amount text, the title text and a battle
 * pass button. These children are exposed to IFastAccess as tokens 1 to 3. gcd maps the
 * class-and-field keys to those tokens, and SetFastValue and GetFastValue switch on them at level
 * zero while passing any other level down to Control.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
	/// <summary>
	/// OutOfLivesExtraLivesPanel is a class used by /DesignFilesLibrary/UI/OutOfLives.fla.
	/// It represents the extra lives panel of the Out Of Lives UI, with its title, the new life amount and a battle pass button.
	/// </summary>
	public class OutOfLivesExtraLivesPanel : Control, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Token 1 for fast access.
		/// </summary>
		public Textfield textNewLifeAmount;
		/// <summary>
		/// Token 2 for fast access.
		/// </summary>
		public Textfield textTitle;
		/// <summary>
		/// Token 3 for fast access. Writes are cast to BattlePassButton.
		/// </summary>
		public BattlePassButton btnBattlePass;

		static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#region Constructors
		
		public OutOfLivesExtraLivesPanel()
		{
		}
		
		#endregion Constructors
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level means the field belongs to a class further up the base chain, so the
			// call continues with level - 1.
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else
			switch (token) {
			// Each case casts value to the field's type, so a mismatched object throws and leaves
			// the field as it was.
			case 1: this.textNewLifeAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
case 2: this.textTitle = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
case 3: this.btnBattlePass = (UserInterface.MovieClips.BattlePassButton)value; break;
				// Any token outside 1 to 3 at level zero throws FastAccessException.
				default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}
		
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			object ret;
			// Mirrors SetFastValue: it walks down the levels to zero, then returns the field named
			// by the token.
			if (level != 0)
				ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			else
			switch (token) {
			case 1: ret = this.textNewLifeAmount; break;
			case 2: ret = this.textTitle; break;
			case 3: ret = this.btnBattlePass; break;
				// Throws for any token other than 1, 2 or 3.
				default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
			return ret;
		}
		
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gcd(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			// The map is built once under the type lock, with one key per child field.
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(3) {[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OutOfLivesExtraLivesPanel", "textNewLifeAmount")]  =  1, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OutOfLivesExtraLivesPanel", "textTitle")]  =  2, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OutOfLivesExtraLivesPanel", "btnBattlePass")]  =  3};
			int i;
			// A found key returns its token with the level packed above bit 24. For example,
			// btnBattlePass at level 2 gives 3 | (2 << 24) = 33554435. Unknown keys go to
			// Control's lookup with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}
		
	}

}
