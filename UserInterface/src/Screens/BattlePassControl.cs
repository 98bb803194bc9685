/*
 * Wraps an in-app store item in a control whose enabling and disabling is routed to the supplied
 * buy button rather than to the control itself.
 */
using Ixtarex.CaptainPlanet;
using UserInterface.Components;
using UserInterface.MovieClips;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    public class BattlePassControl : IAPControl, IFastAccess
    {
        public UIButton btnBuy;

        public BattlePassControl(IapStoreItem item, UIButton btnBuy) : base(item)
        {
            this.btnBuy = btnBuy;
        }

        public override void SetEnable(bool enable)
        {
            btnBuy.Enabled = enable;
        }
    }
}
