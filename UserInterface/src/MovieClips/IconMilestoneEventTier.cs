/*
 * A text field whose timeline shows a tier marker, with frame 0 as the not-completed look and the
 * last frame as the completed look. SetStatus jumps straight to either end, while
 * PlayCompleteAnimation plays forward from the current frame and halts at the last frame. The
 * IFastAccess members add no fields and pass every access through to UITextField.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{    
  /// <summary>
  /// IconMilestoneEventTier is a class used by /DesignFilesLibrary/UI/MilestoneEvent.fla.
	/// It represents the number for the current tier on the left side of the progress bar.
  /// </summary>
	public class IconMilestoneEventTier : Components.UITextField, Ixtarex.Aspects.IFastAccess
	{
		public void SetStatus(bool Completed)
		{
			// Frames are addressed from zero here, so TotalFrames - 1 is the last frame. With a
			// 10-frame clip, true stops on frame 9 and false on frame 0.
			GotoAndStop(Completed ? TotalFrames - 1 : 0);
		}

		public void PlayCompleteAnimation()
		{
			// The stop script is attached to the final frame before Play starts, so playback ends
			// on the same frame that SetStatus(true) shows.
			AddFrameScript(TotalFrames - 1, StopScript);
			Play();
		}
		
		/// <summary>
		/// Never gets entries, so gbv always defers to the base.
		/// </summary>
		static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		#region Constructors
		
		public IconMilestoneEventTier()
		{
		}
		
		#endregion Constructors
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level is forwarded one step down the base chain with level - 1.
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
		protected static int gbv(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			// Always a miss, so the result comes from UITextField.gff with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = Components.UITextField.gff(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}
		
	}
}
