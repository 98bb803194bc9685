/*
 * Adds the token-based accessors to HeaderYellow, a UITextField with no members exposed at this
 * level. fjh resolves a FastTokenKey by deferring to UITextField.gff, while GetFastValue and
 * SetFastValue lower the level by one per base class until it reaches 0.
 */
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
	public partial class HeaderYellow : UITextField, IFastAccess
  {
    /// <summary>
    /// Created on first use and never filled, so all keys resolve in the base.
    /// </summary>
    private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
                                          void IFastAccess.SetFastValue(int token, int level, object value)
                                          {
                                    	      // A level-0 set hits the empty switch and returns;
                                    	      // no exception is raised for an unknown token.
                                    	      if (level != 0) { base.SetFastValue(token, level - 1, value); return; }
                                              switch (token)
                                              {
                                              }
                                          }
                                          object IFastAccess.GetFastValue(int token, int level)
                                          {
                                              if (level != 0) return base.GetFastValue(token, level - 1);
                                              switch (token)
                                              {
                                                  // A level-0 get throws for any token, since nothing
                                                  // is readable here.
                                                  default: throw new FastAccessException(token);
                                              }
                                          }
                   /// <summary>
                   /// Synchronized on a static method locks on the type, so only one thread creates
                   /// the map.
                   /// </summary>
                   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                   protected static new int fjh(FastTokenKey fastTokenKey, int level)
                    {
                        if(__FastAccessMap == null)
                            __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
                        int token;
                        // A miss passes level + 1 to the base, so the count includes this class.
                        if(!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                            token = UITextField.gff(fastTokenKey, level + 1);
                        else
                            token |= level << 24;
                        return token;
                    }
  }
}
