/*
 * Shows a screen where the player picks an avatar from a scrolling grid and may edit a display
 * name, then sends and saves any changes. OnAddedToStage lays out the screen and chooses how the
 * name field behaves: locked by a restriction, blocked by the change limit, or editable. It then
 * builds the avatar list, marks the saved avatar and starts the show animation once the connection
 * check passes. Taps on list items update selectedAvatarIndex and the preview icon. OK runs
 * TrySaveDisplayInfo, which validates the name online, writes the save data and closes.
 * shouldSaveDisplayName is set by the name field's focus handler and cleared by the save path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.SaveData;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Game.Tracking;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class AvatarSetup : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public Textfield textNameTitle;
        public Textfield avatarName;
        public MovieClip render;
        public IconAvatar iconAvatar;
        public MovieClip iconInput;
        public MovieClip bgAvatarName;
        public MovieClip scrollArea;
        public MovieClip topCover;
        public MovieClip topMask;
        public MovieClip bottomMask;
        public UIButton btnOk;
        public UIButton btnCancel;

        /// <summary>
        /// Groups of display objects passed to the show animation as its top, bottom and button
        /// sets.
        /// </summary>
        DisplayObject[] topObjects;
        DisplayObject[] bottomObjects;
        DisplayObject[] buttonObjects;

        List<object> fadeObjects;

        UIScrollingList scrollingList;

        /// <summary>
        /// Index into enabledAvatars of the highlighted item; it starts at 0 until InitAvatar sets
        /// it.
        /// </summary>
        int selectedAvatarIndex;
        /// <summary>
        /// Set only when the player focuses an editable name field. A name is validated and saved
        /// only while this is true.
        /// </summary>
        bool shouldSaveDisplayName;

        private TweenCancellationToken avatarSelectionTweenCancellationToken;

        List<AvatarData> enabledAvatars;

        #region Properties
        private CaptainPlanet CaptainPlanet => GameApplication.Instance.GetSystem<CaptainPlanet>();
        private OnlineOnlySaveData onlineOnlySaveData => Root.GetGlobalComponent<OnlineOnlyComponent>().SaveData;
        private System.DateTimeOffset currentTime => Root.GetGlobalComponent<TimeManager>().ServerNow;
        /// <summary>
        /// Recomputed on every read from the server time and the saved counter, so its value can
        /// change while the screen is open.
        /// </summary>
        private bool isNameChangeTimeLimitReached => IsNameChangeTimeLimitReached();
        private bool IsNameChangeForbidden => CaptainPlanet.IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.NAME_CHANGE);

        #endregion

        public AvatarSetup(bool ShowCancelButton = false)
        {
            btnCancel.Visible = ShowCancelButton;
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.PLAYER_AVATAR_SCREEN_DISPLAYED);
            FlashTools.DisableUiInput(true, Name);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            UserInterface.MovieClips.Topbar.Instance.Hide(true);

            Anchor(HorizontalAnchor.CENTER, 0);
            btnOk.Anchor(VerticalAnchor.BOTTOM, 42);
            textDesc.VAlign = TextFormatVAlign.CENTER;
            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.WORD;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.AvatarSetupTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AvatarSetupDesc");
            textNameTitle.HtmlText = Root.Instance.Localization.FormatString("UI.AvatarSetupName");

            // Display names are capped at 16 characters.
            avatarName.MaxChars = 16;

            // When no display name is saved, the field shows the literal text "UI.Error".
            avatarName.Text = Root.GetGlobalComponent<OnlineOnlyComponent>().SaveData.UserDisplayInfo.DisplayName ?? "UI.Error";
            if (IsNameChangeForbidden)
            {
                iconInput.Visible = false;
                avatarName.MouseEnabled = false;
            }
            else if (isNameChangeTimeLimitReached)
            {
                // At the limit the field stays non-editable; focusing it only shows the limit
                // message.
                avatarName.FocusIn += AvatarName_FocusIn;
            }
            else
            {
                avatarName.TextfieldType = TextfieldType.INPUT;
                // Typed input is limited to letters, digits and spaces.
                avatarName.Restrict = "A-Z a-z 0-9";
                avatarName.FocusIn += AvatarName_FocusIn;
            }

            btnOk.LabelID = "UI.OK";
            btnOk.TouchTap += BtnOk_TouchTap;

            if (btnCancel.Visible)
            {
                btnCancel.LabelID = "UI.Cancel";
                btnCancel.Anchor(VerticalAnchor.BOTTOM, 42);
                // The buttons sit on either side of the centre, 16 units from it. For example, a
                // 200-wide OK button is centred at +116 and Cancel at -116.
                btnOk.Anchor(HorizontalAnchor.CENTER, btnOk.Width * 0.5f + 16);
                btnCancel.Anchor(HorizontalAnchor.CENTER, -btnOk.Width * 0.5f - 16);
                btnCancel.TouchTap += BtnCancel_TouchTap;
            }
            else
            {
                btnOk.Anchor(HorizontalAnchor.CENTER, 0);
            }

            var cover = topCover;
            var mask = topMask;
            // The cover and both masks are stretched to the viewport width, and the bottom mask is
            // placed at the viewport's bottom edge.
            var width = bottomMask.Width = (topMask.Width = topCover.Width = Root.Instance.LocalViewport.Width);
            bottomMask.Y = Root.Instance.LocalViewport.Height;

            enabledAvatars = Root.GetGlobalComponent<AvatarDataTable>().EnabledAvatars;

            // The list area starts 80 units below the name box and runs to the bottom of the
            // viewport.
            scrollArea.Y = bgAvatarName.GetBounds(this).Bottom + 80;
            scrollArea.Height = Root.Instance.LocalViewport.Height - scrollArea.Y;

            scrollingList = FlashTools.CreateVerticalScrollingList(scrollArea);
            scrollingList.Y = scrollArea.Y;

            scrollingList.OuterBounds = scrollArea.GetBounds(scrollArea);

            Rectangle rect = scrollArea.GetBounds(scrollArea);
            // The inner bounds exclude both masks. For example, an 800-high area with a 40-high
            // top mask and a 60-high bottom mask gives inner bounds starting 40 lower and 700
            // high.
            rect.Y += topMask.Height;
            rect.Height -= bottomMask.Height + topMask.Height;
            scrollingList.InnerBounds = rect;
            // Inserted at the bottom mask's child index, so the list sits beneath that mask in the
            // display order.
            AddChildAt(scrollingList, GetChildIndex(bottomMask));

            scrollingList.CreateItemFunction = CreateAvatarListItem;
            scrollingList.Layout = new GridLayout
            {
                CellWidth = 0.25f,
                CellHeight = 250,
                Orientation = GridLayout.GridLayoutOrientation.Vertical,
                Container = scrollingList.GetChildByName("holder") as DisplayObjectContainer,
                HAnchor = HorizontalAnchor.CENTER,
            };

            scrollingList.ItemTap += ScrollingList_ItemTap;
            // Setting the count after CreateItemFunction and Layout lets the list build items with
            // CreateAvatarListItem. InitAvatar runs after this so that displayed items exist to
            // select.
            scrollingList.ItemCount = enabledAvatars.Count;

            InitAvatar();

            // Reset after InitAvatar so that only a later focus on the name field enables saving
            // the name.
            shouldSaveDisplayName = false;

            topObjects = new DisplayObject[] { textTitle, textDesc, textNameTitle, bgAvatarName, avatarName, iconInput, iconAvatar };
            bottomObjects = new DisplayObject[] { scrollingList };
            buttonObjects = new DisplayObject[] { btnOk, btnCancel };

            fadeObjects = new List<object>();

            HandleNoInternet(() =>
            {
                FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, null, null);
            });
        }

        /// <summary>
        /// Closes the screen when not online. Otherwise it re-enables the UI input that was
        /// disabled when the screen was added.
        /// </summary>
        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            if (Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE)
                Close();
            else
                FlashTools.DisableUiInput(false, Name);
        }

        void AvatarName_FocusIn(object sender, FocusEventArgs e)
        {
            // Limit reached: shows a message screen without awaiting it, and the field stays
            // non-editable.
            if (isNameChangeTimeLimitReached)
            {
                var desc = Root.Instance.Localization.FormatString("UI.YouCanOnlyChangeYourNameLimitedTimes");
                var characterWithButtonsScreen = new CharacterWithButtonsScreen(desc, "C_Merlin", null, "UI.OK", null, null);
                MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(characterWithButtonsScreen));
            }
            else
            {
                // Unsubscribes so the name setup runs only once. A failed validation in
                // TrySaveDisplayInfo subscribes it again.
                avatarName.FocusIn -= AvatarName_FocusIn;
                // A timestamp of Unix time 0 marks a name that has never been changed, so the
                // field is cleared for typing.
                if (onlineOnlySaveData.UserDisplayInfo.DisplayNameTimestamp.ToUnixTimeSeconds() == 0)
                {
                    avatarName.Text = string.Empty;
                }
                shouldSaveDisplayName = true;
            }
        }

        private void ScrollingList_ItemTap(object sender, ListViewItemEventArgs e)
        {
            // Items that are not IconAvatar arrive here as null.
            SetSelectedAvatar(e.DisplayItem as IconAvatar);
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
        }

        void BtnOk_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Disabled until the save finishes or the connection check fails, so repeated taps
            // cannot start a second save.
            btnOk.Enabled = false;
            HandleNoInternet(async () =>
            {
                // Input is blocked only while the save is awaited, and the block is released by
                // the using scope even if it throws.
                using (FlashTools.BlockInput(this))
                    await TrySaveDisplayInfo();

                btnOk.Enabled = true;
            }, () => btnOk.Enabled = true);
        }

        void BtnCancel_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Runs OnSuccess when the connection check passes. On failure it runs OnAdditionalFail and
        /// then closes the screen.
        /// </summary>
        void HandleNoInternet(System.Action OnSuccess = null, System.Action OnAdditionalFail = null)
        {
            var source = new System.Threading.CancellationTokenSource();
            MoreAsync.FireAndForgetTask(NoInternetHandler.HandleNoInternet(() => { OnSuccess?.Invoke(); }, () => 
            {
                OnAdditionalFail?.Invoke();
                Close();
            }, null, source.Token));
        }

        private void InitAvatar()
        {
            var savedAvatarId = onlineOnlySaveData.UserDisplayInfo.Avatar;
            // Looks for the saved avatar among the enabled ones. If it is missing or disabled, the
            // first item is selected instead.
            var savedAvatarIndex = enabledAvatars.FindIndex(a => a.UIID == savedAvatarId);
            if (savedAvatarIndex >= 0)
            {
                // The displayed items are indexed with the data index from enabledAvatars.
                SetSelectedAvatar(scrollingList.GetDisplayedItems()[savedAvatarIndex] as IconAvatar);
            }
            else
            {
                SetSelectedAvatar(scrollingList.GetDisplayedItems()[0] as IconAvatar);
            }
        }

        async Task TrySaveDisplayInfo()
        {
            var configData = Root.GetGlobalComponent<ConfigDataTable>().Config;

            // A null entry in enabledAvatars falls back to the currently saved avatar id.
            var avatarId = enabledAvatars[selectedAvatarIndex]?.UIID ?? onlineOnlySaveData.UserDisplayInfo.Avatar;
            // Only spaces are trimmed; other whitespace stays in the name.
            var displayName = avatarName.Text.Trim(' ');

            //If the name is empty just refresh back to the default one
            if (string.IsNullOrEmpty(displayName))
            {
                shouldSaveDisplayName = false;
                avatarName.Text = string.Empty;
                // An empty name restores the saved one and returns without closing. Any avatar
                // change is not saved on this path either.
                displayName = avatarName.Text = onlineOnlySaveData.UserDisplayInfo.DisplayName;
                return;
            }

            //It's the same name
            if (displayName == onlineOnlySaveData.UserDisplayInfo.DisplayName)
            {
                shouldSaveDisplayName = false;
            }

            // Computed after the name checks but before the RPC, so an avatar change can be saved
            // without a name change.
            var shouldSaveAvatar = onlineOnlySaveData.UserDisplayInfo.Avatar != avatarId;

            if (shouldSaveDisplayName)
            {
                bool success = false;
                // Asks the server to validate the name. A missing reply or a missing "success"
                // value counts as a failure.
                var msg = (await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.ValidateClientName, displayName)) as MessageJsonParam;
                if (msg?.Value != null)
                {
                    success = msg.Value.Value<bool>("success");
                }

                //If the name wasn't checked internally fail
                if (!success)
                {
                    shouldSaveDisplayName = false;

                    //Refresh the textfield back to the default name
                    avatarName.Text = onlineOnlySaveData.UserDisplayInfo.DisplayName;

                    // Builds the submitted name with the server-reported bad words highlighted, to
                    // append to the error text.
                    var nameWithErrors = GetBadWordsText(displayName, msg);

                    var inappropiateDesc = Root.Instance.Localization.FormatString("UI.InappropiateNameDesc") + nameWithErrors;
                    var characterWithButtonsScreen = new CharacterWithButtonsScreen(inappropiateDesc, "C_Merlin", "UI.InappropiateNameTitle", "UI.OK", null, null);
                    await FlashTools.PushScreenWithBlurAsync(characterWithButtonsScreen);

                    // Re-subscribes so the next focus sets shouldSaveDisplayName again.
                    avatarName.FocusIn += AvatarName_FocusIn;
                    return;
                }
            }

            // When nothing changed, nothing is sent or serialized, but the screen still closes.
            if (shouldSaveAvatar || shouldSaveDisplayName)
            {
                //Avatar Logic
                if (shouldSaveAvatar)
                {
                    // The avatar is sent to the server and written to the local save data.
                    TypedNetworkMessage<string>.Send(ENetworkMessageType.SET_USER_AVATAR, avatarId);
                    onlineOnlySaveData.UserDisplayInfo.Avatar = avatarId;
                }

                //DisplayName Logic
                if (shouldSaveDisplayName || IsNameChangeForbidden)
                {
                    // Counter window: if more hours than NameChangeHoursLimit have passed since
                    // the timestamp, a new window starts with counter 1. Otherwise the counter
                    // grows. For example, with a 24-hour limit, a change 30 hours later resets to
                    // 1, and one 5 hours later goes from 2 to 3.
                    var pastHours = currentTime.Subtract(onlineOnlySaveData.UserDisplayInfo.DisplayNameTimestamp).TotalHours;
                    if (pastHours > configData.NameChangeHoursLimit)
                    {
                        onlineOnlySaveData.UserDisplayInfo.DisplayNameTimestamp = currentTime;
                        onlineOnlySaveData.UserDisplayInfo.DisplayNameCounter = 1;
                    }
                    else
                    {
                        onlineOnlySaveData.UserDisplayInfo.DisplayNameCounter += 1;
                    }
                    onlineOnlySaveData.UserDisplayInfo.DisplayName = displayName;
                }

                Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.PLAYER_AVATAR_SAVED);
                // Persists every save section, including the avatar and name fields updated above.
                Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }

            Close();
        }

        private void SetSelectedAvatar(IconAvatar newAvatar)
        {
            // Hides the previous highlight. On the first call this looks up index 0.
            var oldAvatar = scrollingList.GetItemByDataIndex(selectedAvatarIndex) as IconAvatar;
            if (oldAvatar != null)
            {
                oldAvatar.selection.Visible = false;
            }

            scrollingList.ScrollTo(newAvatar);
            selectedAvatarIndex = scrollingList.GetItemIndex(newAvatar);

            newAvatar.selection.Visible = true;

            // Cancels any running highlight tween before a new one starts, so two scale tweens
            // never drive the same selection.
            avatarSelectionTweenCancellationToken?.Invoke(false);
            avatarSelectionTweenCancellationToken = new TweenCancellationToken();
            // The selection scales from 0.75 to 1 over 350 with a bounce ease.
            Tween.FromTo(newAvatar.selection, 350,
                new TweenProperties(null, 0, Easing.Bounce.EaseOut),
                new { scaleX = 0.75f, scaleY = 0.75f },
                new { scaleX = 1f, scaleY = 1f },
                avatarSelectionTweenCancellationToken);
            
            // The preview icon updates only when the selected entry is not null.
            var newAvatarData = enabledAvatars[selectedAvatarIndex];
            if (newAvatarData != null)
            {
                iconAvatar.SetIconPath("Menus/images/Avatars/" + newAvatarData.FileName);
            }
        }

        /// <summary>
        /// Item factory for the scrolling list. itemIndex is the data index into enabledAvatars.
        /// </summary>
        private DisplayObject CreateAvatarListItem(int itemIndex, object[] args)
        {
            var newItem = new IconAvatar();

            var avatarData = enabledAvatars[itemIndex];
            if (avatarData != null)
            {
                newItem.SetIconPath("Menus/images/Avatars/" + avatarData.FileName);
            }

            return newItem;
        }

        /// <summary>
        /// Walks the name one character at a time. When a bad word starts at the current index, it
        /// emits that word underlined in red and skips its length. For example, "abcdef" with bad
        /// word "cd" at index 2 yields "&lt;br&gt;ab", then "cd" highlighted, then "ef". The
        /// emitted text comes from the server's word, not from the name.
        /// </summary>
        private string GetBadWordsText(string name, MessageJsonParam msg)
        {
            string text = string.Empty;
            if (msg?.Value != null)
            {
                text += "<br>";
                var badWords = msg.Value["badWords"] as JArray;
                var cbadWords = badWords.ToObject<List<BadWord>>();
                var counter = 0;
                while (counter < name.Length)
                {
                    var word = cbadWords.Where(bw => bw.Index == counter).FirstOrDefault();
                    if (word != null)
                    {
                        text += "<u><font color=\"#FF0000\">" + word.Word + "</font></u>";
                        counter += word.Word.Length;
                    }
                    else
                    {
                        text += name[counter];
                        counter += 1;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// True only when both limits apply: the counter is at or above
        /// NameChangeAllowedInTimePeriod, and no more than NameChangeHoursLimit hours have passed.
        /// For example, with 3 allowed in 24 hours, a counter of 3 at 10 hours is true, while a
        /// counter of 2, or 30 hours, gives false.
        /// </summary>
        private bool IsNameChangeTimeLimitReached()
        {
            var data = Root.GetGlobalComponent<ConfigDataTable>().Config;
            var pastHours = currentTime.Subtract(onlineOnlySaveData.UserDisplayInfo.DisplayNameTimestamp).TotalHours;

            var reachMaxUsagePerHours = onlineOnlySaveData.UserDisplayInfo.DisplayNameCounter < data.NameChangeAllowedInTimePeriod;
            var reachMaxHoursElapsed = pastHours > data.NameChangeHoursLimit;

            return !reachMaxUsagePerHours && !reachMaxHoursElapsed;
        }

        /// <summary>
        /// Disables input first so no taps reach the screen while it is removed from the menu
        /// stack.
        /// </summary>
        private void Close()
        {
            FlashTools.DisableUiInput(true, Name);
            Root.Instance.MenuStack.Remove(this);
        }

        protected override void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // Stops the highlight tween so it does not keep running on removed objects.
            avatarSelectionTweenCancellationToken?.Invoke(false);
        }

        /// <summary>
        /// The back key acts on the Cancel button.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnCancel;
        /// <summary>
        /// Shape of each entry in the server's badWords array. Index is the character position in
        /// the submitted name.
        /// </summary>
        private class BadWord
        {
            public string Word { get; set; }
            public int Index { get; set; }
            public string Language { get; set; }
        }
    }
}
