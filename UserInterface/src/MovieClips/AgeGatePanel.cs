/*
 * Fades the control in and out by tweening its alpha, with mouse input disabled while a fade runs.
 * Show and Hide share one static cancellation token, so starting either one cancels a fade still
 * running on any AgeGatePanel instance. Each fade's completion handler clears the token again. The
 * fast-access members add no fields and forward to MovieClip.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UserInterface.MovieClips
{
    public class AgeGatePanel : MovieClip, IFastAccess
    {
        /// <summary>
        /// Static, so it is shared across all instances. It is set to a fresh token when a fade
        /// starts and set to null by that fade's completion handler.
        /// </summary>
        private static TweenCancellationToken tweenCancellationToken;
        /// <summary>
        /// This is the duration passed to Tween.To. Hide separately waits Task.Delay(200)
        /// milliseconds, a literal that must be kept equal to this value by hand.
        /// </summary>
        private const float AnimTime = 200f;
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        public void Show()
        {
            TweenCancellationToken cancellationToken = AgeGatePanel.tweenCancellationToken;
            // Invoke(true) cancels a fade still in flight, so the old fade and the new one do not
            // both drive Alpha.
            if (cancellationToken != null)
                cancellationToken.Invoke(true);
            AgeGatePanel.tweenCancellationToken = new TweenCancellationToken();
            this.Visible = true;
            // Input stays off for the whole fade-in, and the completion handler turns it back on,
            // so taps during the fade are ignored.
            this.MouseEnabled = this.MouseChildren = false;
            Tween.To(this, AnimTime, new TweenProperties((object)null)
            {
                FromValues = new { Alpha = 0.0f },
                ToValues = new { Alpha = 1f },
                OnComplete = _ =>
                {
                    this.MouseEnabled = this.MouseChildren = true;
                    AgeGatePanel.tweenCancellationToken = null;
                }
            }, AgeGatePanel.tweenCancellationToken);
        }

        public async Task Hide()
        {
            TweenCancellationToken cancellationToken = AgeGatePanel.tweenCancellationToken;
            if (cancellationToken != null)
                cancellationToken.Invoke(true);
            AgeGatePanel.tweenCancellationToken = new TweenCancellationToken();
            this.MouseEnabled = this.MouseChildren = false;
            Tween tween = Tween.To(this, AnimTime, new TweenProperties((object)null)
            {
                FromValues = new { Alpha = 1f },
                ToValues = new { Alpha = 0.0f },
                OnComplete = _ =>
                {
                    // Visible is cleared only after the fade-out completes, so the panel stays
                    // drawn while its alpha drops to 0.
                    this.Visible = false;
                    AgeGatePanel.tweenCancellationToken = null;
                }
            }, AgeGatePanel.tweenCancellationToken);
            // The returned task finishes after a fixed 200 ms delay, not when the tween reports
            // completion. An awaiting caller may therefore resume slightly before or after
            // OnComplete runs.
            await Task.Delay(200);
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
                _ = token;
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object obj = null;
            if (level != 0)
                obj = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                _ = token;
            return obj;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int fxe(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.AgeGatePanel.__FastAccessMap == null)
                UserInterface.MovieClips.AgeGatePanel.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.AgeGatePanel.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = MovieClip.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
