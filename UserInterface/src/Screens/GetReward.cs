/*
 * Shows a single reward popup. When the screen is added to the stage it positions its text fields
 * and reward visuals, fills the texts according to the runtime type of the reward, and then plays
 * a staged fade-and-scale tween sequence. Only after that sequence completes does the claim button
 * get its tap handler, the OnShown event fire and FlashTools.DisableUiInput(false) run. Tapping
 * claim detaches the handler and pops the screen off the menu stack. UpdateByReward is virtual, so
 * subclasses can fill the texts differently while keeping the layout and animation.
 */
using System;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Screens
{
    using Game;
    using Game.Components;
    using static Game.Components.LifeManager;
    using Game.Items;
    using Game.DataTables;
    using Game.Rewards;
    using UserInterface.Components;
    using Game.Boosters;
    using UserInterface.MovieClips;
    using UserInterface.Utils;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Layout;

    public class GetReward : RewardScreen
    {
        /// <summary>
        /// Raised from the tween sequence's completion callback, not when the screen is added, so
        /// subscribers run only after every element has animated in.
        /// </summary>
        public event Action OnShown;
        public TemplateBg bg;
        public TemplateBg bgReward;
        public Textfield textTitle;
        public Textfield textYourReward;
        public Textfield textRewardName;
        public Textfield textRewardDesc;
        public TextGetRewardAmount textAmount;
        public MovieClip iconGold;
        public Textfield textGoldAmount;
        public UIButton btnClaim;
        public MovieClip render;

        protected readonly QuantifiedReward reward;
        private readonly string titleId;
        private readonly string descriptionId;
        /// <summary>
        /// Being private and never reassigned in this class, this stays true, so the animated
        /// reward path always runs.
        /// </summary>
        private bool animatedReward = true;
        /// <summary>
        /// This template goes to ShowAnimatedReward and is separate from the popup background
        /// template that bg gets in OnAddedToStage.
        /// </summary>
        private const string bgTemplateName = "Templates/BGRadial/BgReward.tx";

        /// <summary>
        /// An empty descriptionId means the description comes only from the reward type; a
        /// non-empty one overrides it in UpdateByReward.
        /// </summary>
        public GetReward(QuantifiedReward reward, string titleId = "", string descriptionId = "")
        {
            IsKeepingBelowVisible = true;
            this.reward = reward;
            this.titleId = titleId;
            this.descriptionId = descriptionId;
        }

        protected override async void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            UserInterface.MovieClips.Topbar.Instance.Hide(true);

            bg.BgTemplateName = "Templates/BGRadial/BgPositivePopup.tx";

            this.Anchor(HorizontalAnchor.Center);
            btnClaim.Anchor(VerticalAnchor.Bottom, 228);

            // The reward is first drawn into render. When animated, render is then hidden once
            // ShowAnimatedReward has used it.
            FlashTools.ShowReward(reward.Reward, render);
            if (animatedReward)
            {
                FlashTools.ShowAnimatedReward(bgTemplateName, bgReward, render, bg.gameObject.Parent);
                render.Visible = false;
            }

            // If the title sits above the top notch, both header texts move down by the same
            // amount and keep their spacing. For example, a notch of 60 and a title Y of 40 give
            // an offset of 20, which moves the title to 60.
            var offset = Root.topNotchSize - textTitle.Y;
            if (offset > 0)
            {
                textTitle.Y += offset;
                textYourReward.Y += offset;
            }

            // Amount sits below the viewport centre by 40% of render's height, e.g. viewport 1000
            // and render 200 give 580. The name is at 70% of the height minus the amount's height,
            // the description 16 below the name, and the gold text shares the name's row with the
            // icon at its vertical middle.
            textAmount.Y = Root.Instance.LocalViewport.Height / 2 + render.Height * 0.4f;
            textRewardName.Y = Root.Instance.LocalViewport.Height * 0.7f - textAmount.Height;
            textRewardDesc.Y = textRewardName.Y + textRewardName.Height + 16f;
            textGoldAmount.Y = textRewardName.Y;
            iconGold.Y = (textGoldAmount.Y + textGoldAmount.Height / 2);

            textRewardDesc.AntiSpillType = textRewardName.AntiSpillType =
                textGoldAmount.AntiSpillType = textYourReward.AntiSpillType = textTitle.AntiSpillType = AntiSpillType.NoAntiSpill;

            textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(titleId));
            textYourReward.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.GetRewardYourReward"));
            // Gold defaults are cleared here so that only the gold branch of UpdateByReward makes
            // them visible.
            iconGold.Visible = false;
            textGoldAmount.HtmlText = string.Empty;

            UpdateByReward();

            btnClaim.LabelID = "UI.Claim";

            // OnAddedToStage is async void, so this await only delays the rest of the method; the
            // caller does not wait for the animation.
            await StartShowAnimation();
        }

        protected virtual void UpdateByReward()
        {
            // The first matching case wins. A reward of any other type leaves the name,
            // description and amount as they were, but descriptionId below still applies.
            switch (reward.Reward)
            {
                case Currency currency:
                    CurrencyData currencyData = Root.GetGlobalComponent<EconomyDataTable>().CurrenciesData[currency.Type];
                    // Gold shows only a number beside the gold icon and clears the name,
                    // description and multiplier texts.
                    if (currency.Type == CurrencyType.Gold)
                    {
                        textGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(reward.Amount);
                        iconGold.Visible = true;
                        textRewardName.HtmlText = string.Empty;
                        textRewardDesc.HtmlText = string.Empty;
                        textAmount.Label = string.Empty;
                    }
                    else
                    {
                        textAmount.Label = Root.Instance.Localization.FormatString("common.MultiplyAmount", reward.Amount);
                        textRewardName.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(currencyData.NameLocId));
                        textRewardDesc.HtmlText = Root.Instance.Localization.FormatString(currencyData.ShortDescLocId);
                    }
                    break;

                case InfiniteLivesItemTimeData ilData:
                    // The title depends on the lives currency type. The duration is built from
                    // minutes, so 120 minutes is formatted as a two-hour duration, and the amount
                    // is aligned horizontally with the claim button.
                    textRewardName.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(ilData.Type == CurrencyType.SideProgressEventLife ? "UI.TLEHeart"
                        : "UI.InfiniteLivesTitle"));
                    textRewardDesc.HtmlText = Root.Instance.Localization.FormatString("UI.InfiniteLivesDesc");
                    textAmount.Label = Root.Instance.Localization.FormatDuration(Ixtarex.Engine.Time.FromMinutes(ilData.Minutes));
                    textAmount.X = btnClaim.X;
                    break;

                case IInventoryItem item:
                    // Combo boosters get no name or description, but their multiplier amount is
                    // still shown.
                    if (item is Booster booster && Booster.IsComboItem(booster))
                    {
                        textRewardName.HtmlText = string.Empty;
                        textRewardDesc.HtmlText = string.Empty;
                    }
                    else
                    {
                        textRewardName.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(item.NameLocId));
                        textRewardDesc.HtmlText = Root.Instance.Localization.FormatString(item.ShortDescLocId);
                    }
                    textAmount.Label = Root.Instance.Localization.FormatString("common.MultiplyAmount", reward.Amount);
                    break;
            }

            // This runs after the switch, so a caller-supplied description replaces whatever the
            // matched case set.
            if (!string.IsNullOrEmpty(descriptionId))
            {
                textRewardDesc.HtmlText = Root.Instance.Localization.FormatString(descriptionId);
            }
        }

        private async Task StartShowAnimation()
        {
            // The daily reward stinger plays only when no add-to-stage audio label is set.
            if (string.IsNullOrEmpty(AddToStageAudioActionLabel))
            {
                PlayAudio("m_stinger_reward_daily");
            }

            // Pivots are centred before the tweens are built, so the scale tweens grow each field
            // around its middle.
            FlashTools.CenterPivot(textTitle);
            FlashTools.CenterPivot(textYourReward);
            FlashTools.CenterPivot(textRewardDesc);
            FlashTools.CenterPivot(textRewardName);
            FlashTools.CenterPivot(textAmount);

            // Every child starts invisible and each tween fades its own target in. bgReward is
            // restored at once, so it shows from the start.
            foreach(DisplayObject child in Children)
            {
                child.Alpha = 0;
            }

            bgReward.Alpha = 1;
            // With this delay the headers animate from 800 to 1050, render and the amounts from
            // 1150 to 1600, and the name, description and button start at 1550. The name and
            // description finish at 2000 and the button at 1900.
            float startDelay = 800;

            var tweens = new TweenSequence();
            tweens.Add(new Tween(bg, 250, new TweenProperties(new { Alpha = 1f }) { FromValues = new { Alpha = 0f } }));
            // Each header drops from a quarter of the viewport height above its laid-out Y, which
            // is 250 for a viewport height of 1000.
            tweens.Add(new Tween(textTitle, 250, new TweenProperties(new { Alpha = 1f, Y = textTitle.Y }, startDelay, Easing.Cubic.EaseOut) { FromValues = new { Alpha = 0f, Y = textTitle.Y - Root.Instance.LocalViewport.Height * 0.25f } }));
            tweens.Add(new Tween(textYourReward, 250, new TweenProperties(new { Alpha = 1f, Y = textYourReward.Y }, startDelay, Easing.Cubic.EaseOut) { FromValues = new { Alpha = 0f, Y = textYourReward.Y - Root.Instance.LocalViewport.Height * 0.25f } }));
            tweens.Add(new Tween(render, 450, new TweenProperties(new { Alpha = 1f, ScaleX = render.ScaleX, ScaleY = render.ScaleY }, startDelay + 350, Easing.Overbounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = render.ScaleX * 2, ScaleY = render.ScaleY * 2 } }));
            tweens.Add(new Tween(textAmount, 450, new TweenProperties(new { Alpha = 1f, ScaleX = textAmount.ScaleX, ScaleY = textAmount.ScaleY }, startDelay + 350, Easing.Overbounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = textAmount.ScaleX * 2, ScaleY = textAmount.ScaleY * 2 } }));
            // The gold text and icon take textAmount's scale values, not their own.
            tweens.Add(new Tween(textGoldAmount, 450, new TweenProperties(new { Alpha = 1f, ScaleX = textAmount.ScaleX, ScaleY = textAmount.ScaleY }, startDelay + 350, Easing.Overbounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = textAmount.ScaleX * 2, ScaleY = textAmount.ScaleY * 2 } }));
            tweens.Add(new Tween(iconGold, 450, new TweenProperties(new { Alpha = 1f, ScaleX = textAmount.ScaleX, ScaleY = textAmount.ScaleY }, startDelay + 350, Easing.Overbounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = textAmount.ScaleX * 2, ScaleY = textAmount.ScaleY * 2 } }));
            tweens.Add(new Tween(textRewardName, 450, new TweenProperties(new { Alpha = 1f }, startDelay + 750, Easing.Cubic.EaseOut) { FromValues = new { Alpha = 0f } }));
            tweens.Add(new Tween(textRewardDesc, 450, new TweenProperties(new { Alpha = 1f }, startDelay + 750, Easing.Cubic.EaseOut) { FromValues = new { Alpha = 0f } }));
            tweens.Add(new Tween(btnClaim, 350, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, startDelay + 750, Easing.Bounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f } }));

            // The tap handler is attached only here, so taps on claim during the animation do
            // nothing.
            tweens.OnComplete = _ =>
            {
                btnClaim.TouchTap += GetReward_TouchTap;
                OnShown?.Invoke();
                FlashTools.DisableUiInput(false);
            };

            tweens.Play();
            await tweens.WhenCompleteOrCancelled();
        }

        private void GetReward_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The handler is removed before popping, so a second tap cannot pop the menu stack
            // twice.
            btnClaim.TouchTap -= GetReward_TouchTap;
            Root.Instance.MenuStack.Pop();
        }
    }
}
