/*
 * A labelled settings row that pairs a checkbox with one NotificationGroup. The constructor
 * derives the label key from the group and hooks the checkbox. When the checkbox toggles, the row
 * raises its own CheckedChanged with itself as sender, so listeners can tell which group changed.
 * The checkbox, the group and the CheckedChanged callback are also reachable through IFastAccess
 * as tokens 1, 2 and 3.
 */
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Util;
using System;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class NotificationOptionsLine : UITextField, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Token 1 for fast access. The constructor subscribes to its CheckedChanged event.
		/// </summary>
		public Checkbox checkbox;
		/// <summary>
		/// Token 2 for fast access. It also supplies the label key in the constructor.
		/// </summary>
		public NotificationGroup group;

		/// <summary>
		/// Token 3 for fast access. It is raised by the checkbox handler, and its setter is
		/// internal.
		/// </summary>
		public Action<object, EventArgs> CheckedChanged { get; internal set; }
		static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		#region Constructors

		public NotificationOptionsLine(NotificationGroup group)
		{
			// The label key is "UI." followed by the group's ToString text, so a group that prints
			// as Foo gives "UI.Foo".
			this.LabelID = "UI." + group.ToString();
			this.group = group;
			checkbox.CheckedChanged += CheckboxNotifications_CheckedChanged;
			// Lets child display objects such as the checkbox take mouse input inside this row.
			MouseChildren = true;
		}
		
		#endregion Constructors

		private void CheckboxNotifications_CheckedChanged(object sender, EventArgs e)
		{
			// Listeners receive this row, not the checkbox, as sender, and null in place of
			// EventArgs. Nothing happens when no handler is set.
			CheckedChanged?.Invoke(this, null);
		}
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Own tokens apply only once level has come down to zero.
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else
			switch (token) {
			case 1: this.checkbox = (Checkbox)value; break;
case 2: this.group = (Game.DataTables.NotificationGroup)value; break;
// A value that is not an Action<object, EventArgs> makes the cast throw.
case 3: this.CheckedChanged = (System.Action<object, System.EventArgs>)value; break;
				default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}
		
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			object ret;
			if (level != 0)
				ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			else
			switch (token) {
			case 1: ret = this.checkbox; break;
case 2: ret = this.group; break;
case 3: ret = this.CheckedChanged; break;
				// Tokens other than 1 to 3 are rejected at level zero.
				default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
			return ret;
		}
		
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gcb(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			// Built lazily under the type lock with the three member names as keys.
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(3) {[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.NotificationOptionsLine", "checkbox")]  =  1, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.NotificationOptionsLine", "group")]  =  2, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.NotificationOptionsLine", "CheckedChanged")]  =  3};
			int i;
			// A hit keeps the token in the low bits and stores the level from bit 24 up. For
			// example, group at level 1 gives 2 | (1 << 24) = 16777218. A miss defers to
			// UITextField.gff with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UITextField.gff(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}
		
	}
}
