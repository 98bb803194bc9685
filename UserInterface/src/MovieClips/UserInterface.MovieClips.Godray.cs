/*
 * Godray is a Control that loads a template onto itself the first time it reaches the stage. All
 * other token-based member access passes to Control, because fjs and the two IFastAccess methods
 * hold no entries of their own. The load starts from the AddedToStage handler, not from the
 * constructor.
 */
using System;
using System.Collections.Generic;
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
	public partial class Godray : Ixtarex.Engine.UI.Controls.Control, IFastAccess
  {
    /// <summary>
    /// Never filled, so it only serves to make every lookup miss.
    /// </summary>
    private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
                                          void IFastAccess.SetFastValue(int token, int level, object value)
                                          {
                                    	      if (level != 0) { base.SetFastValue(token, level - 1, value); return; }
                                              switch (token)
                                              {
                                              }
                                          }
                                          object IFastAccess.GetFastValue(int token, int level)
                                          {
                                              // A nonzero level moves one class up; level 0 throws
                                              // for any token.
                                              if (level != 0) return base.GetFastValue(token, level - 1);
                                              switch (token)
                                              {
                                                  default: throw new FastAccessException(token);
                                              }
                                          }
                   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                   protected static new int fjs(FastTokenKey fastTokenKey, int level)
                    {
                        if(__FastAccessMap == null)
                            __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
                        int token;
                        // The map is empty, so keys always go to Control's resolver with level +
                        // 1.
                        if(!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                            token = Ixtarex.Engine.UI.Controls.Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
                        else
                            token |= level << 24;
                        return token;
                    }
    public Godray()
    {
      // The constructor only subscribes; the template is loaded on stage entry.
      AddedToStage += Godray_AddedToStage;
    }
    private async void Godray_AddedToStage(object sender, System.EventArgs e)
    {
      // Unsubscribing first means that if the clip is added to the stage again, the template is
      // not loaded a second time.
      AddedToStage -= Godray_AddedToStage;
      // Nothing awaits this async void handler, so the code that raises the event does not wait
      // for the load to finish.
      await FlashTools.LoadTemplateAsync(this, "Templates/Meshes/FX/fx_lottery_wheel.tx", 2.2f);
    }
  }
}
