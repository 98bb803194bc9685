/*
 * RefreshRender refreshes the first BdaeDisplay found among the clip's descendants, and
 * WhenTouchTap exposes TouchTap as an observable of its event arguments.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utils
{
    public static class MovieClipExtension
    {
        public static bool RefreshRender(this MovieClip render)
        {
            var bdae = render.EnumerateAllChildren<BdaeDisplay>().FirstOrDefault();

            // Returns false when no BdaeDisplay exists (a null makes the comparison false), when
            // the display is disposed, or when its root object is destroyed.
            if (bdae?.IsDisposed == false && !bdae.RootObject.Destroyed)
            {
                bdae.RefreshRootObject();
                return true;
            }
            return false;
        }

        public static IObservable<TouchEventArgs> WhenTouchTap(this MovieClip movieClip)
        {
            return Observable.FromEventPattern<TouchEventHandler, TouchEventArgs>(
                h => movieClip.TouchTap += h,
                h => movieClip.TouchTap -= h).Select(ep => ep.EventArgs);
        }
    }
}
