/*
 * Init sets up the button for one currency type. It picks the icon frame, then shows either the
 * infinity mark or the minus text, depending on whether that currency is infinite.
 */
using Game.Components;
using Game.DataTables;

using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Components;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A "give up" or a "no" button, the usually important one.
    /// </summary>
    public class ButtonGiveUp : UserInterface.Components.UIButton
    {
        [FastAccess] public MovieClip icon;
        [FastAccess] public MovieClip infinity;
        [FastAccess] public UITextField textMinus;

        public void Init(CurrencyType lifeType)
        {
            // Any type other than Life or Firefly keeps frame 0 on both clips.
            var frame = 0;
            switch (lifeType)
            {
                case CurrencyType.Life: frame = 1; break;
                case CurrencyType.Firefly: frame = 2; textMinus.GetChildAt(0).X -= 50; break;
            }
            infinity.GotoAndStop(frame);
            icon.GotoAndStop(frame);

            // Asks the global LifeManager, so exactly one of the infinity clip and the minus text
            // ends up visible.
            var infiniteCount = Root.GetGlobalComponent<LifeManager>().HasInfiniteLives(lifeType);

            infinity.Visible = infiniteCount;
            textMinus.Visible = !infinity.Visible;

            LabelID = "UI.GiveUp"; // Hack: Needed for adding label
        }
    }
}
