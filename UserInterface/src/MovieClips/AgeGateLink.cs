/*
 * A text field that reacts to taps. The constructor subscribes a tap handler and turns on mouse
 * input for itself, its children and the inner tf field, and each tap plays a select sound and
 * recolors the text. Its fast-access members carry no fields of their own and forward everything
 * to UITextField.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using System.Runtime.CompilerServices;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class AgeGateLink : UITextField, IFastAccess
    {
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        public AgeGateLink()
        {
            this.TouchTap += new TouchEventHandler(this.AgeGateLink_TouchTap);
            this.MouseEnabled = true;
            this.MouseChildren = true;
            this.tf.MouseEnabled = true;
        }

        private void AgeGateLink_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The null-conditional call skips the sound when no global audio actor is set, but the
            // color change below still happens.
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
            // The color is set on every tap, and this class has no step that sets it back.
            this.tf.TextColor = 6697830U;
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
        new protected static int fwx(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.AgeGateLink.__FastAccessMap == null)
                UserInterface.MovieClips.AgeGateLink.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.AgeGateLink.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = UITextField.gff(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
