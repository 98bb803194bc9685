/*
 * IconProfile is a MovieClip that exposes its render child clip through integer tokens. fjy maps
 * the key for "render" to token 1, and GetFastValue and SetFastValue read or assign that field
 * when the level is 0, sending any other level to MovieClip with the level reduced by one.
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
	public partial class IconProfile : Ixtarex.Engine.UI.Flash.Display.MovieClip, IFastAccess
  {
    /// <summary>
    /// Read and written by token 1 in the accessors below.
    /// </summary>
    public Ixtarex.Engine.UI.Flash.Display.MovieClip render;
    private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
                                          void IFastAccess.SetFastValue(int token, int level, object value)
                                          {
                                    	      if (level != 0) { base.SetFastValue(token, level - 1, value); return; }
                                              switch (token)
                                              {
                                                  // The cast throws InvalidCastException for a value
                                                  // that is not a MovieClip; null is stored as is.
                                                  case 1: this.render = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
                                                  default: throw new FastAccessException(token);
                                              }
                                          }
                                          object IFastAccess.GetFastValue(int token, int level)
                                          {
                                              if (level != 0) return base.GetFastValue(token, level - 1);
                                              switch (token)
                                              {
                                                  case 1: return this.render;
                                                  // Only token 1 is known at this level; any other
                                                  // token at level 0 throws.
                                                  default: throw new FastAccessException(token);
                                              }
                                          }
                   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                   protected static new int fjy(FastTokenKey fastTokenKey, int level)
                    {
                        // The key pairs the bracketed type string with the member name, and a
                        // lookup must match both to get 1.
                        if(__FastAccessMap == null)
                            __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>
                            {
[new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IconProfile", "render")] = 1, 
                            };
                        int token;
                        // A hit returns 1 with the level in bits 24 and up, so render is 1 at
                        // level 0 and 16777217 at level 1. A miss goes to MovieClip's resolver
                        // with level + 1.
                        if(!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                            token = Ixtarex.Engine.UI.Flash.Display.MovieClip.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
                        else
                            token |= level << 24;
                        return token;
                    }
    public IconProfile()
    {
    }
  }
}
