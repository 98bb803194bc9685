/*
 * Lays out and wires a PurchaseSummary screen from Data, and Screen must be assigned before
 * InitScreen is called. InitScreen sets texts and the background, positions the button, gold icon,
 * gold amount and bundle slots, anchors the screen and hides the top bar. It then hands the screen
 * to its AssetLoader and RewardShower and starts the OK button's entrance animation.
 */
namespace UserInterface.Screens.RewardSummaries
{
    using MovieClips;

    using UserInterface.Utils;


    using Game;
    using Game.Utils;

    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Layout;

    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;

    public class PurchaseSummaryInitializer
    {
        private readonly Data data;

        public PurchaseSummary Screen { get; set; }

        public PurchaseSummaryInitializer(Data data)
        {
            this.data = data;
        }

        public void InitScreen()
        {
            InitTitle();

            InitBg();
            // The button is anchored here before InitIconGold reads its bounds. The gold icon is
            // placed before the amount text and bundle slots are positioned from it.
            InitBtnOk();
            InitIconGold();
            InitTextGoldAmount();
            InitBundleItems();
            InitTextDesc();

            Screen.Anchor(HorizontalAnchor.CENTER, 0);

            Topbar.Instance.Hide(true);

            // Moves render to its "render" frame before the asset loader receives the screen.
            Screen.render.GotoAndStop("render");

            Screen.AssetLoader.Init(Screen, data.StoreItem);

            Screen.RewardShower.Init(Screen, data);
            StartBtnAnim();
        }

        private void InitTitle()
        {
            Screen.textTitle.AntiSpillType= Ixtarex.Engine.UI.Flash.Text.AntiSpillType.SCALE | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.MULTI_LINE;
            Screen.textTitle.HtmlText = data.TitleHtmlText;
        }

        private void InitBg()
        {
            Screen.bg.BgTemplateName = "Templates/BGRadial/BgAquisition.tx";
        }

        private void InitBtnOk()
        {
            Screen.btnOk.LabelID = "UI.OK";
            Screen.btnOk.Anchor(VerticalAnchor.BOTTOM, 228);
            Screen.btnOk.Visible = false;
        }

        private void InitIconGold()
        {
            // Centers the block made of the gold icon and bundle slots between the render area and
            // the button. For example, render bottom 300 and icon height 100 give a top of 250,
            // and button top 716 gives a bottom of 700, so the middle is 475. Content height is
            // 100 + 200 + 16 = 316, and with the icon's local top at -50, Y = 475 - 158 + 50 =
            // 367.
            float topSeparator = Screen.render.GetBounds(Screen).Bottom - Screen.iconGold.Height / 2;
            float bottomSeparator = Screen.btnOk.GetBounds(Screen).Top - 16;
            float contentHeight = Screen.iconGold.Height + Screen.bundleItems.Height + 16;

            float coerceCenterRectY = topSeparator + (bottomSeparator - topSeparator) / 2;

            // Subtracting the icon's own top bound turns the wanted top edge into the clip's Y
            // position.
            Screen.iconGold.Y = coerceCenterRectY - contentHeight / 2 - Screen.iconGold.GetBounds(Screen.iconGold).Top;
        }

        private void InitTextGoldAmount()
        {
            Screen.textGoldAmount.Y = Screen.iconGold.Y - Screen.textGoldAmount.Height / 2;
            Screen.textGoldAmount.AntiSpillType= Ixtarex.Engine.UI.Flash.Text.AntiSpillType.SCALE | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.MULTI_LINE;
            Screen.textGoldAmount.VAlign= Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
        }

        private void InitBundleItems()
        {
            Screen.bundleItems.Y = Screen.iconGold.GetBounds(Screen).Bottom + Screen.bundleItems.Height / 2 + 16;
        }

        private void InitTextDesc()
        {
            Screen.textDesc.HtmlText = string.Empty;
        }

        private void StartBtnAnim()
        {
            // The original scale is kept so the bounce can bring the button back to it from 0.4.
            float scale = Screen.btnOk.ScaleX;
            Screen.btnOk.ScaleX = Screen.btnOk.ScaleY = 0.4f;

            Tween.DelayedCall(1000, (_) =>
            {
                Screen.btnOk.Visible = true;

                TweenFactory.To(Screen.btnOk, 1000, new TweenProperties(
                    new
                    {
                       ScaleX = scale,
                       ScaleY = scale
                    },
                    0,
                    Bounce.EaseOut
                )
                {
                    OnComplete = (__) =>
                    {
                        // The tap handler is attached only after the bounce finishes. Disabling
                        // the button first makes repeated taps pop the menu stack only once.
                        Screen.btnOk.TouchTap += delegate
                        {
                            if (Screen.btnOk.Enabled)
                            {
                                Screen.btnOk.Enabled = false;
                                Root.Instance.MenuStack.Pop();
                            }
                        };
                    }
                });
            });
        }
    }
}
