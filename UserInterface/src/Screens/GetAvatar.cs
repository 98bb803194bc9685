/*
 * Shows a reward popup for a newly granted avatar. When added to the stage it hides the top bar,
 * lays out and localizes its texts, loads the avatar icon and plays a staggered tween intro. The
 * two buttons are wired, and DisableUiInput(false) is called, only when that intro completes.
 * OnShown is raised once the intro completes or is cancelled. Claim just closes the screen; Apply
 * first stores the avatar as the user's choice when it differs from the saved one, then closes.
 */
using System;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.DataTables;
using Game.SaveData;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Templates;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;

namespace UserInterface.Screens
{
    public class GetAvatar : RewardScreen
    {
        /// <summary>
        /// Template for the animated reward background behind the icon; bg itself gets a different
        /// radial template on stage entry.
        /// </summary>
        private const string bgTemplateName = "Templates/BGRadial/BgReward.tx";
        [FastAccess("UserInterface.Screens.GetAvatar")] public TemplateBg bg;
        [FastAccess("UserInterface.Screens.GetAvatar")] public TemplateBg bgReward;
        [FastAccess("UserInterface.Screens.GetAvatar")] public Textfield textTitle;
        [FastAccess("UserInterface.Screens.GetAvatar")] public Textfield   textYourReward;
        [FastAccess("UserInterface.Screens.GetAvatar")] public Textfield   textRewardName;
        [FastAccess("UserInterface.Screens.GetAvatar")] public Textfield   textRewardDesc;

        [FastAccess("UserInterface.Screens.GetAvatar")] public UIButton btnApply;
        [FastAccess("UserInterface.Screens.GetAvatar")] public UIButton btnClaim;
        
        [FastAccess("UserInterface.Screens.GetAvatar")] public IconAvatar iconAvatar;
        
        public event Action OnShown;
        
        /// <summary>
        /// Localization key formatted into the uppercase title.
        /// </summary>
        [FastAccess("UserInterface.Screens.GetAvatar")] private readonly string titleId;
        
        [FastAccess("UserInterface.Screens.GetAvatar")] private readonly AvatarData avatar;
        
        /// <summary>
        /// Audio action started at the beginning of the intro animation.
        /// </summary>
        [FastAccess("UserInterface.Screens.GetAvatar")] private readonly string audioAction = "m_stinger_reward_daily";
        
        public GetAvatar(AvatarData avatar, string titleId)
        {
            IsKeepingBelowVisible = true;
            this.titleId = titleId;
            this.avatar = avatar;
        }
        
        protected override async void OnAddedToStage(object sender, EventArgs e)
        {
            Topbar.Instance.Hide(true);
            bg.BgTemplateName = "Templates/BGRadial/BgPositivePopup.tx";
            Anchor(HorizontalAnchor.CENTER, 0);
            btnClaim.Anchor(VerticalAnchor.BOTTOM, 228);
            btnApply.Anchor(VerticalAnchor.BOTTOM, 228);
            // Pushes the title and subtitle below the top notch when the notch is taller than the
            // title's Y. For example, a notch of 60 and a title Y of 40 move both texts down by
            // 20; an offset of zero or less leaves them in place.
            var topNotchOffset = Root.topNotchSize - textTitle.Y;
            if (topNotchOffset > 0)
            {
                textTitle.Y       += topNotchOffset;
                textYourReward.Y  += topNotchOffset;
            }

            // With a null avatar the icon keeps its current image and gets no golden outline, and
            // Apply later skips the save step.
            if (avatar != null)
            {
                iconAvatar.SetIconPath("Menus/images/Avatars/" + avatar.FileName);
                iconAvatar.iconGoldenOutline.Visible = true;
            }
            
            DisplayObject[] toCenters = {textRewardName, textRewardDesc};
            // Vertically centers the reward name and description in the space between the icon and
            // the Apply button.
            FlashTools.VerticalCenterDisplayObjects(toCenters, iconAvatar, btnApply, 48);
            textTitle.AntiSpillType = textYourReward.AntiSpillType = textRewardName.AntiSpillType = textRewardDesc.AntiSpillType = AntiSpillType.BOTH;
            textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(titleId));
            textYourReward.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.GetRewardYourReward"));
            textRewardName.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.Avatar"));
            textRewardDesc.HtmlText = Root.Instance.Localization.FormatString("UI.GetAvatarDesc");
            btnApply.LabelID = "UI.ApplyNow";
            btnClaim.LabelID = "UI.Claim";
            FlashTools.ShowAnimatedReward(bgTemplateName,bgReward, iconAvatar, bg.gameObject.Parent, false);
            await StartShowAnimation();
        }

        private async Task StartShowAnimation()
        {
            if (audioAction != null)
            {
                Root.Instance.AudioGlobalActor?.StartAction(audioAction);
            }
            // Pivots are centered before the tweens read the current positions and scales as their
            // targets.
            FlashTools.CenterPivot(textTitle);
            FlashTools.CenterPivot(textYourReward);
            FlashTools.CenterPivot(textRewardDesc);
            FlashTools.CenterPivot(textRewardName);
            
            // Every child starts fully transparent so that nothing appears before its own tween
            // runs.
            foreach (var child in Children)
            {
                child.Alpha = 0.0f;
            }

            // bgReward has no tween in the sequence, so it is made opaque at once.
            bgReward.Alpha = 1.0f;
            // Base delay for the staged entrance. Title and subtitle wait 800 and drop in from a
            // quarter of the viewport height above their resting Y. The icon waits 1150 and
            // shrinks from double scale. The name, description and buttons wait 1550.
            var startDelay = 800.0f;
            var tweens = new TweenSequence
            {
                new Tween(bg, 250, new TweenProperties {FromValues = new { Alpha = 0f }, Values = new { Alpha = 1f }}),
                new Tween(textTitle, 250, new TweenProperties
                {
                    FromValues = new { Alpha = 0f, Y = textTitle.Y - Root.Instance.LocalViewport.Height * 0.25f },
                    Values = new { Alpha = 1f, Y = textTitle.Y },
                    Delay = startDelay,
                    Easing = Easing.Cubic.EaseOut
                }),
                new Tween(textYourReward, 250, new TweenProperties
                {
                    FromValues = new { Alpha = 0f, Y = textYourReward.Y - Root.Instance.LocalViewport.Height * 0.25f },
                    Values = new { Alpha = 1f, Y = textYourReward.Y },
                    Delay = startDelay,
                    Easing = Easing.Cubic.EaseOut
                }),
                new Tween(iconAvatar, 450, new TweenProperties
                {
                    FromValues = new { Alpha = 0f, ScaleX = iconAvatar.ScaleX * 2f, ScaleY = iconAvatar.ScaleY * 2f },
                    Values = new { Alpha = 1f, ScaleX = iconAvatar.ScaleX, ScaleY = iconAvatar.ScaleY },
                    Delay = startDelay + 350f,
                    Easing = Easing.Overbounce.EaseOut
                }),
                new Tween(textRewardName, 450, new TweenProperties
                {
                    FromValues = new { Alpha = 0f },
                    Values = new { Alpha = 1f },
                    Delay = startDelay + 750,
                    Easing = Easing.Cubic.EaseOut
                }),
                new Tween(textRewardDesc, 450, new TweenProperties
                {
                    FromValues = new { Alpha = 0f },
                    Values = new { Alpha = 1f },
                    Delay = startDelay + 750,
                    Easing = Easing.Cubic.EaseOut
                }),
                new Tween(btnApply, 350, new TweenProperties
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f },
                    Values = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f },
                    Delay = startDelay + 750,
                    Easing = Easing.Bounce.EaseOut
                }),
                new Tween(btnClaim, 350, new TweenProperties
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f },
                    Values = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f },
                    Delay = startDelay + 750,
                    Easing = Easing.Bounce.EaseOut
                })
            };
            // Tap handlers are attached only here, so taps made during the intro do nothing.
            tweens.OnComplete = (_) =>
            {
                btnClaim.TouchTap += GetAvatarClaim;
                btnApply.TouchTap += GetAvatarApply;
                FlashTools.DisableUiInput(false);
            };
            tweens.Play();
            // OnShown is raised whether the sequence finished or was cancelled.
            await tweens.WhenCompleteOrCancelled();
            OnShown?.Invoke();
        }
        
        private void GetAvatarClaim(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }
        
        private void GetAvatarApply(object sender, TouchEventArgs touchEvent)
        {
            var onlineOnlySaveData = Root.GetGlobalComponent<Game.Online.OnlineOnlyComponent>().SaveData;
            // If the stored avatar already matches this one, no message is sent and nothing is
            // saved; the screen just closes.
            if (avatar != null && onlineOnlySaveData.UserDisplayInfo.Avatar != avatar.UIID)
            {
                // Tells the server about the new avatar. The local save data is then updated to
                // match and all player saves are serialized.
                Game.Online.TypedNetworkMessage<string>.Send(Game.Online.ENetworkMessageType.SET_USER_AVATAR, avatar.UIID, 0);
                onlineOnlySaveData.UserDisplayInfo.Avatar = avatar.UIID;
                Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }
            Close();
        }

        private void Close()
        {
            // Both handlers are removed before the screen leaves the menu stack, and UI input is
            // disabled through DisableUiInput with no argument.
            btnClaim.TouchTap -= GetAvatarClaim;
            btnApply.TouchTap -= GetAvatarApply;
            FlashTools.DisableUiInput();
            Root.Instance.MenuStack.Remove(this);
        }
    }
}
