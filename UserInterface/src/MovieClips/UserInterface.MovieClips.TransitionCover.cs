/*
 * TransitionCover is a Control played as a timeline. Once it reaches the stage, it puts a cover
 * sprite behind its content. When playback hits the "mid" label, it completes AnimToMidTask so
 * awaiting code resumes. At "end" it resets input, detaches itself and disposes after a delay.
 * Frame scripts are registered in the constructor and the cover is made in the AddedToStage
 * handler, where Stage can be read. Its three members are also reachable as tokens 1 to 3 through
 * fjl and the IFastAccess methods.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Components;
using UserInterface;

namespace UserInterface.MovieClips
{
	public partial class TransitionCover : Ixtarex.Engine.UI.Controls.Control, IFastAccess
  {
    /// <summary>
    /// Created in the constructor and completed by the mid frame script; AnimToMidTask exposes its
    /// Task.
    /// </summary>
    private System.Threading.Tasks.TaskCompletionSource<object> animToMidCompletion;
    private Ixtarex.Engine.UI.Flash.Display.Sprite cover;
    private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
    /// <summary>
    /// Returns the task of whatever source the field holds now, so replacing the field changes what
    /// later callers await.
    /// </summary>
    public System.Threading.Tasks.Task AnimToMidTask { get => this.animToMidCompletion.Task; }
                                          void IFastAccess.SetFastValue(int token, int level, object value)
                                          {
                                    	      if (level != 0) { base.SetFastValue(token, level - 1, value); return; }
                                              switch (token)
                                              {
                                                  // Token 3 is the read-only AnimToMidTask, so a set
                                                  // for it is accepted and ignored.
                                                  case 3: break;
                                                  case 1: this.animToMidCompletion = (TaskCompletionSource<object>)value; break;
                                                  case 2: this.cover = (Sprite)value; break;
                                                  // At level 0, tokens other than 1, 2 and 3 throw.
                                                  default: throw new FastAccessException(token);
                                              }
                                          }
                                          object IFastAccess.GetFastValue(int token, int level)
                                          {
                                              if (level != 0) return base.GetFastValue(token, level - 1);
                                              switch (token)
                                              {
                                                  case 1: return this.animToMidCompletion;
                                                  case 2: return this.cover;
                                                  case 3: return AnimToMidTask;
                                                  default: throw new FastAccessException(token);
                                              }
                                          }
                   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                   protected static new int fjl(FastTokenKey fastTokenKey, int level)
                    {
                        // Names map to 1 for animToMidCompletion, 2 for cover and 3 for
                        // AnimToMidTask, matching the cases in both accessors.
                        if(__FastAccessMap == null)
                            __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>
                            {
[new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.TransitionCover", "animToMidCompletion")] = 1, 
[new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.TransitionCover", "cover")] = 2, 
[new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.TransitionCover", "AnimToMidTask")] = 3, 
                            };
                        int token;
                        // A hit for cover at level 0 returns 2; a miss goes to Control's resolver
                        // with level + 1.
                        if(!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                            token = Ixtarex.Engine.UI.Controls.Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
                        else
                            token |= level << 24;
                        return token;
                    }
    public TransitionCover()
    {
      // RunContinuationsAsynchronously keeps code awaiting AnimToMidTask from running inline
      // inside the mid frame script's TrySetResult call.
      animToMidCompletion = new System.Threading.Tasks.TaskCompletionSource<object>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
      // TrySetResult returns false instead of throwing if mid is reached again after the task has
      // completed.
      AddFrameScript("mid", (Ixtarex.Engine.UI.Flash.Display.MovieClip mc) => { (mc as TransitionCover).animToMidCompletion.TrySetResult(null); });
      AddFrameScript("go", Ixtarex.Engine.UI.Flash.Display.MovieClip.StopScript);
      // Input is reset only if an SWFComponent is found. The clip leaves its parent first, and
      // Dispose runs later through Tween.DelayedCall rather than inside its own frame script.
      AddFrameScript("end", (Ixtarex.Engine.UI.Flash.Display.MovieClip mc) => { Root.GetGlobalComponent<Ixtarex.Engine.SWFComponent>()?.Input.Reset(); mc.Parent?.RemoveChild(mc); Ixtarex.Engine.UI.Animation.Tween.DelayedCall(1, (x) => mc.Dispose(), null); });
      this.AddedToStage += TransitionCover_AddedToStage;
    }
    private void TransitionCover_AddedToStage(object sender, System.EventArgs e)
    {
      // Removed first so the cover is built only once, even if the clip is added to the stage
      // again.
      this.AddedToStage -= TransitionCover_AddedToStage;
      cover = FlashTools.CreateCover(Stage.GetBounds(this));
      // Index 0 puts the cover beneath every existing child.
      AddChildAt(cover, 0);
    }
  }
}
