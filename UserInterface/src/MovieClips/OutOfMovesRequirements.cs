/*
 * A text field that shows a localized, upper-cased remaining-goals label and, on request, a row of
 * requirement icons above it. SetRequirements reads the active Condition components of the current
 * victory condition's game object and adds one IngameHUDRequirement per condition. It centres the
 * row horizontally and marks each icon whose condition has nothing left to do as complete. The
 * IFastAccess members add no fields.
 */
using Game;
using Game.Scripts.Conditions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System;
using System.Linq;
using UserInterface.Components;


namespace UserInterface.MovieClips
{
	public class OutOfMovesRequirements : UITextField, Ixtarex.Aspects.IFastAccess
	{
		static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#region Constructors
		public OutOfMovesRequirements()
		{
			// The label is localized and upper-cased once, at construction.
			Label = Root.Instance.Localization.FormatString("UI.RemainingGoals").ToUppercase();
		}

		#endregion Constructors

		public void SetRequirements()
		{
			int idx = 0;
			// The set of conditions is whatever components are active at the moment of the call.
			var conditions = Root.Instance.GameLogic.VictoryCondition.GameObject.AllActiveComponents.OfType<Condition>();
			var count = conditions.Count();
			foreach (var condition in conditions)
			{
				// Each condition gets its own icon, named req_0, req_1 and so on, in the order the
				// conditions are enumerated.
				IngameHUDRequirement req = new IngameHUDRequirement(condition);
				req.Name = "req_" + idx.ToString();
				// Centres the row on x = 0 with a gap of 1.2 icon widths. The float division keeps
				// odd counts centred. With 3 icons of width 50 the step is 60, and the icons sit
				// at -60, 0 and 60. With 2 icons they sit at -30 and 30.
				req.X = (idx - count / 2f + 0.5f) * (req.Width * 1.2f);
				req.Y = -32;
				AddChild(req);
				// Only a remaining count of exactly zero switches an icon to its completed state.
				if (condition.GetRemaining() == 0)
				{
					req.Complete();
				}
				idx++;
			}
		}
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else {
				int i = token;
			}
		}
		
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
		
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gce(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UITextField.gff(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}
		
	}
}
