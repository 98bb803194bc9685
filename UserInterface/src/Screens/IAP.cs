/*
 * Runs the in-app store screen. When added to the stage it lays out a title, an icon, a
 * description and a scrolling list, then hides them and waits on an internet check. The first
 * callback of that check shows and animates the screen; the second closes it. The list holds store
 * items with hub promos and items missing DLC filtered out, sorted by one of two comparers, plus a
 * trailing button that toggles between featured and all items. Each frame, rows with pending or
 * active transactions are disabled. Closing animates out and then pops the menu stack, and removal
 * from the stage completes the caller's task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
    /// <summary>
    /// Puts items that have a FeaturedIndex before those without one, then sorts ascending by
    /// FeaturedIndex, then ascending by PriceValue. If x has index 2 and y has none, the result is
    /// -1 and x comes first.
    /// </summary>
    internal class MainStorePageOrder : IComparer<IapStoreItem>
    {
        public int Compare(IapStoreItem x, IapStoreItem y)
        {
            // The operands are reversed, so that true (has an index) sorts before false.
            var featuredIndexComparison = y.FeaturedIndex.HasValue.CompareTo(x.FeaturedIndex.HasValue);
            if (featuredIndexComparison == 0)
            {
                // A zero result here means both items have an index or both lack one, so checking
                // x alone is enough.
                if (x.FeaturedIndex.HasValue)
                {
                    featuredIndexComparison = x.FeaturedIndex.Value.CompareTo(y.FeaturedIndex.Value);
                }
                if (featuredIndexComparison == 0)
                {
                    featuredIndexComparison = x.PriceValue.CompareTo(y.PriceValue);
                }
            }
            return featuredIndexComparison;
        }
    }
    public class IAP : UIMenu, IFastAccess
    {
        // Nested Types
        public new class Redirection : UserInterface.Redirections.Redirection
        {
        }

        // Fields
        public TemplateBg bg;

        public MovieClip scrollArea;

        public MovieClip iconShop;

        public MovieClip bottomMask;

        public ButtonCloseScreen btnClose;

        public UIButton btnCloseOFT;

        public Textfield textShopTitle;

        public Textfield textShopDesc;

        /// <summary>
        /// Set only by the second constructor. It is cancelled on the out-of-lives redirection and
        /// given Successful on removal from the stage. Once one of these completes it, the other
        /// TrySet call has no effect.
        /// </summary>
        private TaskCompletionSource<bool> completion = null;

        private UIScrollingList iapList;

        /// <summary>
        /// Each toggle inverts this flag. OnAddedToStage sets it true just before the first toggle,
        /// so the screen opens on featured items.
        /// </summary>
        private bool ShowingAllItems;

        private IComparer<IapStoreItem> StorePageOrderer;

        /// <summary>
        /// Cleared when the current item set comes out empty, which hides the toggle button.
        /// Nothing shown here sets it back to true.
        /// </summary>
        private bool showBtnMore = true;

        private bool startAnimationShown;

        /// <summary>
        /// An unsorted snapshot. Sorting happens each time a row is created.
        /// </summary>
        private IReadOnlyCollection<IapStoreItem> iapItems;

        /// <summary>
        /// Created on each add to the stage and cancelled on removal. Its token lets the pending
        /// internet check stop.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        private static Dictionary<FastTokenKey, int> __FastAccessMap;


        // Properties
        public bool Successful { get; set; }


        // Constructors
        public IAP()
        {
        }

        /// <summary>
        /// Keeps the caller's completion source so that closing the screen can report Successful to
        /// it.
        /// </summary>
        public IAP(TaskCompletionSource<bool> completion, long missingAmount)
        {
            this.completion = completion;
        }


        // Methods
        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            // Shows the top bar whenever this screen regains focus.
            Topbar.Instance.Show(true);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Input stays off, close buttons included, until the show animation finishes.
            FlashTools.DisableUiInput(true);
            btnClose.MouseEnabled = btnCloseOFT.MouseEnabled = false;
            // Paired with ExitSection in OnRemovedFromStage.
            Pointcut.EnterSection("online_store");
            btnClose.TouchTap += BtnClose_TouchTap;
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            bg.gameObject.GetOrAddComponent<MaterialFade>().Fade = 0f;
            this.bottomMask.Alpha = 0f;
            Anchor(HorizontalAnchor.CENTER, 0);
            textShopTitle.AntiSpillType = textShopDesc.AntiSpillType = AntiSpillType.Defensive;
            textShopTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.IAP_Title"));
            textShopDesc.HtmlText = Root.Instance.Localization.FormatString("UI.IAP_Desc");
            // Stacks the layout top-down: the title clears the top notch and the top bar, the icon
            // centres on the title, the description sits under the icon, and the scroll area
            // starts 16 below it.
            textShopTitle.Y = 32 + Root.topNotchSize + Topbar.Instance.Height;
            iconShop.Y = textShopTitle.GetBounds(this).Center.Y;
            textShopDesc.Y = iconShop.GetBounds(this).Bottom;
            scrollArea.Y = textShopDesc.GetBounds(this).Bottom + 16;
            bottomMask.Y = Root.Instance.LocalViewport.Height;
            bottomMask.Width = Root.Instance.LocalViewport.Width;
            bottomMask.Height += Root.bottomNotchSize;
            // Sizes the scroll area's first child so it ends 16 above the close button.
            // UpdateLocalBounds then refreshes the bounds read below.
            scrollArea.GetChildAt(0).Height = btnClose.GetBounds(this).Top - 16 - scrollArea.Y;
            scrollArea.UpdateLocalBounds();
            this.iapList = new UIScrollingList(typeof(MovieClip));
            // Both bounds are read before the scroll area grows. Only the outer bounds and the
            // mask are extended by the bottom mask's height, so content can scroll underneath it.
            var innerBounds = scrollArea.GetBounds(scrollArea);
            var outerBounds = scrollArea.GetBounds(scrollArea);
            scrollArea.Height += bottomMask.Height;
            outerBounds.Height += bottomMask.Height;
            this.iapList.InnerBounds = innerBounds;
            this.iapList.OuterBounds = outerBounds;
            this.iapList.Mask = scrollArea;
            this.iapList.CreateItemFunction = CreateIapListItem;
            this.iapList.Layout = new VerticalLayout
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.TOP,
                VSpacing = 16,
            };
            // Lets the list overscroll by a tenth of the visible height, for example 80 for an
            // inner height of 800.
            this.iapList.BoundsStretch = innerBounds.Height * 0.1f;
            // Inserting at the bottom mask's index places the list just beneath the mask in
            // drawing order.
            this.AddChildAt(this.iapList, GetChildIndex(bottomMask));
            this.iapList.X = scrollArea.X;
            this.iapList.Y = scrollArea.Y;
            // Set true so that the toggle below flips it to false and loads the featured set.
            ShowingAllItems = true;
            ChangeShowFeaturedOrAllItems();
            // Centres the icon, a 16 gap and the title on the close button's X. For an icon 60
            // wide and a title 300 wide, the sum is 376 and the icon starts at btnClose.X - 188.
            // The text must already be set for TextWidth to be right.
            var sum = iconShop.Width + 16 + textShopTitle.TextWidth;
            iconShop.X = btnClose.X - sum / 2;
            textShopTitle.X = iconShop.GetBounds(this).Right + 16;
            RedirectionHandler.SetComplete<OutOfLives.Redirection>(this.HandleOutOfLivesRedirection);
            var cp = GameApplication.Instance.GetSystem<CaptainPlanet>();
            // Under the third-party purchase restriction, the alternate button takes the close
            // button's Y and label and closes the screen as well. btnClose keeps its handler
            // either way.
            if (cp.IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.ThirdPartyPurchase))
            {
                btnCloseOFT.Y = btnClose.Y;
                btnCloseOFT.LabelID = "UI.Exit";
                btnCloseOFT.TouchTap += BtnClose_TouchTap;
            }
            FlashTools.CenterPivot(textShopTitle);
            FlashTools.CenterPivot(textShopDesc);
            FlashTools.CenterPivot(this.iapList);
            this.cancellationSource = new CancellationTokenSource();
            // Everything stays hidden until the internet check calls back.
            SetVisibleTo(false, this.iconShop, textShopTitle, textShopDesc, this.iapList, btnClose, btnCloseOFT);
            // Unsubscribed in OnRemovedFromStage.
            EnterFrame += IAP_EnterFrame;
            HandleNoInternet();
        }

        private void HandleNoInternet()
        {
            // The first callback reveals the content and whichever close button the restriction
            // selects, then starts the show animation. The second callback runs Close.
            MoreAsync.FireAndForgetTask(NoInternetHandler.HandleNoInternet(() =>
            {
                this.SetVisibleTo(true, this.iconShop, this.textShopTitle, this.textShopDesc, this.iapList, (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.ThirdPartyPurchase)) ? btnCloseOFT : btnClose);
                this.StartShowAnimation();
            }, () =>
            {
                Close();
            }, null, this.cancellationSource.Token));
        }

        /// <summary>
        /// Each frame, re-evaluates every displayed IAPControl. A control is disabled if its
        /// EntryId is empty, if any pending transaction id in the save ends with it, or if the
        /// active-transaction list from the IAP manager contains it. For example, pending
        /// "x.gems100" disables the row "gems100".
        /// </summary>
        private void IAP_EnterFrame(object sender, EventArgs e)
        {
            var transactionEntries = UserInterface.Root.GetGlobalComponent<PlayerSave>().PendingTransactions;
            var result = GameApplication.Instance.GetSystem<IAPManager>().GetActiveTransactionEntryIds();
            var activeIdList = MoreMarshal.NativeStringToString(result);
            // The native string is released immediately after conversion, and only the converted
            // copy is used afterwards.
            MoreMarshal.DestroyNativeString(result);
            foreach (var item in this.iapList.GetDisplayedItems())
            {
                if (item is IAPControl iapControl)
                {
                    bool enabled = !string.IsNullOrEmpty(iapControl.EntryId);
                    if (enabled)
                    {
                        enabled = transactionEntries.None(id => id.EndsWith(iapControl.EntryId));
                        if (enabled)
                        {
                            enabled = !activeIdList.Contains(iapControl.EntryId);
                        }
                    }
                    iapControl.SetEnable(enabled);
                }
            }
        }

        /// <summary>
        /// Cancels the caller's task so that a later TrySetResult does nothing. It then drops any
        /// existing OutOfLives screen while keeping the blur, and opens a new one from the main
        /// menu location with the requested life type.
        /// </summary>
        private async void HandleOutOfLivesRedirection(OutOfLives.Redirection obj)
        {
            this.completion?.TrySetCanceled();
            FlashTools.RemoveScreenButKeepBlur(typeof(OutOfLives));
            await FlashTools.SwitchScreenWithBlurAsync(new OutOfLives(OutOfLives.OpenLocation.MainMenu, obj.LifeType));
        }

        private void StartShowAnimation()
        {
            // Lets StartHideAnimation skip the animation if the show animation never began.
            this.startAnimationShown = true;
            FlashTools.StartShowAnimation(new DisplayObject[] { textShopTitle, textShopDesc, iconShop }, new DisplayObject[] { scrollArea, this.iapList }, new[] { btnClose, this.btnCloseOFT }, new object[] {bg.gameObject, bottomMask}, () =>
            {
                // Re-enables input only once the show animation completes.
                FlashTools.DisableUiInput(false);
                btnClose.MouseEnabled = btnCloseOFT.MouseEnabled = true;
            });
        }

        /// <summary>
        /// Applies one visibility value to every object passed in. Nulls are not skipped.
        /// </summary>
        private void SetVisibleTo(bool visible, params DisplayObject[] displayObjects)
        {
            displayObjects.ForEach((obj) =>
            {
                obj.Visible = visible;
            });
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            // Re-centres the screen after the base resize handling.
            Anchor(HorizontalAnchor.CENTER, 0);
        }

        private void BtnShowMore_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            ChangeShowFeaturedOrAllItems();
        }

        /// <summary>
        /// Flips the mode and rebuilds the item set. The row count is the item count plus one for
        /// the toggle button. If the set is empty, the button is hidden. When the empty set was the
        /// featured one, a recursive call switches to all items; that call cannot recurse again
        /// because ShowingAllItems is then true. If both sets are empty, ItemCount is not updated.
        /// </summary>
        private void ChangeShowFeaturedOrAllItems()
        {
            ShowingAllItems = !ShowingAllItems;
            if (ShowingAllItems)
            {
                this.StorePageOrderer = new SecondaryStorePageOrder();
                // The all-items set keeps everything except hub promos and items with missing DLC.
                // The featured branch additionally requires IsFeatured.
                this.iapItems = GameApplication.Instance.GetSystem<IAPManager>().GetIapItems(null)
                    .Where(i => !i.IsHubPromo)
                    .Where(i => !DlcManager.Instance.GetMissingDlcForIapItem(i).Any())
                    .ToArray();
            }
            else
            {
                this.StorePageOrderer = new MainStorePageOrder();
                this.iapItems = GameApplication.Instance.GetSystem<IAPManager>().GetIapItems(null).Where(i => !i.IsHubPromo && i.IsFeatured)
                    .Where(i => !DlcManager.Instance.GetMissingDlcForIapItem(i).Any())
                    .ToArray();
            }
            if (this.iapItems.Any())
            {
                this.iapList.ItemCount = iapItems.Count + 1;
            }
            else
            {
                this.showBtnMore = false;
                if (!ShowingAllItems)
                {
                    ChangeShowFeaturedOrAllItems();
                }
            }
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            Pointcut.ExitSection("online_store");
            EnterFrame -= IAP_EnterFrame;
            // Reports Successful, which is set from outside this class, to the waiting caller.
            this.completion?.TrySetResult(Successful);
            // Stops the internet check if it is still waiting.
            this.cancellationSource.Cancel();
        }

        /// <summary>
        /// With ItemCount 5, rows 0 to 3 are store items and row 4 is the toggle button, labelled
        /// for the mode it would switch back from. Store rows sort the whole snapshot and take the
        /// element at itemIndex. A character shop card wins over bundle contents, and all other
        /// items become plain lines.
        /// </summary>
        private DisplayObject CreateIapListItem(int itemIndex, object[] args)
        {
            if (itemIndex == this.iapList.ItemCount - 1)
            {
                var btnMore = new ButtonBlue418x152();
                btnMore.LabelID = ShowingAllItems ? "UI.IAP_Show_Less" : "UI.IAP_Show_More";
                btnMore.TouchEndAudio = "sfx_ui_select";
                btnMore.TouchTap += BtnShowMore_TouchTap;
                // Detaches both handlers once the button leaves the stage, so recycled rows do not
                // keep this screen subscribed.
                btnMore.RemovedFromStage += BtnShowMore_RemovedFromStage;
                btnMore.Visible = this.showBtnMore;
                return btnMore;
            }
            var item = (this.iapItems.OrderBy(i => i, StorePageOrderer).ElementAt(itemIndex));
            if (item.CharacterShopCard)
            {
                return new IAPCharacterPack(item);
            }
            if (item.HasBundleItems)
            {
                return new IAPPack(item);
            }
            return new IAPLine(item);
        }

        private void BtnShowMore_RemovedFromStage(object sender, EventArgs e)
        {
            (sender as UIButton).TouchTap -= BtnShowMore_TouchTap;
            (sender as UIButton).RemovedFromStage -= BtnShowMore_RemovedFromStage;
        }

        private void Bg_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Input stays off until the hide sequence finishes.
        /// </summary>
        private void Close()
        {
            FlashTools.DisableUiInput(true);
            StartHideAnimation();
        }

        private void StartHideAnimation()
        {
            // If the show animation ran, the screen pops after the hide animation. Otherwise it
            // pops at once, with input re-enabled in both paths.
            if (this.startAnimationShown)
            {
                FlashTools.StartHideAnimation(new DisplayObject[] { textShopTitle, textShopDesc, iconShop }, new DisplayObject[] { scrollArea, this.iapList }, new DisplayObject[] { btnClose, btnCloseOFT }, new object[] {bg.gameObject, bottomMask}, () =>
                {
                    FlashTools.DisableUiInput(false);
                    Root.Instance.MenuStack.Pop();
                });
            }
            else
            {
                FlashTools.DisableUiInput(false);
                Root.Instance.MenuStack.Pop();
            }
        }

        /// <summary>
        /// Routes the back key to whichever close button the restriction makes visible.
        /// </summary>
        public override InteractiveObject BackKeyHandler => GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.ThirdPartyPurchase) ? btnCloseOFT : btnClose;

	/// <summary>
	/// A nonzero level forwards to the base class with the level reduced by one. Token 18
	/// (BackKeyHandler) is ignored because it is read-only, and unknown tokens throw.
	/// </summary>
	void IFastAccess.SetFastValue(int token, int level, object value)
	{
		if (level != 0)
		{
			base.SetFastValueAtLevel(token, level - 1, value);
			return;
		}
		switch(token)
		{
		case 18:
			break;
		case 1:
			this.bg = (TemplateBg)value;
			break;
		case 2:
			this.scrollArea = (MovieClip)value;
			break;
		case 3:
			this.iconShop = (MovieClip)value;
			break;
		case 4:
			this.bottomMask = (MovieClip)value;
			break;
		case 5:
			this.btnClose = (ButtonCloseScreen)value;
			break;
		case 6:
			this.btnCloseOFT = (UIButton)value;
			break;
		case 7:
			this.textShopTitle = (Textfield)value;
			break;
		case 8:
			this.textShopDesc = (Textfield)value;
			break;
		case 9:
			this.completion = (TaskCompletionSource<bool>)value;
			break;
		case 10:
			this.iapList = (UIScrollingList)value;
			break;
		case 11:
			this.ShowingAllItems = (bool)value;
			break;
		case 12:
			this.StorePageOrderer = (IComparer<IapStoreItem>)value;
			break;
		case 13:
			this.showBtnMore = (bool)value;
			break;
		case 14:
			this.startAnimationShown = (bool)value;
			break;
		case 15:
			this.iapItems = (IReadOnlyCollection<IapStoreItem>)value;
			break;
		case 16:
			this.cancellationSource = (CancellationTokenSource)value;
			break;
		case 17:
			this.Successful = (bool)value;
			break;
		default:
			throw new FastAccessException(token);
		}
	}

	/// <summary>
	/// Mirrors SetFastValue, except that token 18 returns the current BackKeyHandler.
	/// </summary>
	object IFastAccess.GetFastValue(int token, int level)
	{
		if (level != 0)
		{
			return base.GetFastValueAtLevel(token, level - 1);
		}
		switch(token)
		{
		case 1:
			return this.bg;
		case 2:
			return this.scrollArea;
		case 3:
			return this.iconShop;
		case 4:
			return this.bottomMask;
		case 5:
			return this.btnClose;
		case 6:
			return this.btnCloseOFT;
		case 7:
			return this.textShopTitle;
		case 8:
			return this.textShopDesc;
		case 9:
			return this.completion;
		case 10:
			return this.iapList;
		case 11:
			return this.ShowingAllItems;
		case 12:
			return this.StorePageOrderer;
		case 13:
			return this.showBtnMore;
		case 14:
			return this.startAnimationShown;
		case 15:
			return this.iapItems;
		case 16:
			return this.cancellationSource;
		case 17:
			return this.Successful;
		case 18:
			return this.BackKeyHandler;
		default:
			throw new FastAccessException(token);
		}
	}

	/// <summary>
	/// Synchronized, so the static map is built once even under concurrent calls. A key found here
	/// returns its token with the level in bits 24 and up; for example, btnClose at level 1 gives 5
	/// | 1&lt;&lt;24 = 16777221. A key not found is passed to UIMenu with level + 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	protected static new int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
	{
		if(Object.ReferenceEquals(__FastAccessMap, null))
			__FastAccessMap = new Dictionary<FastTokenKey, int>(18)
			{
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "bg")] = 1,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "scrollArea")] = 2,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "iconShop")] = 3,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "bottomMask")] = 4,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "btnClose")] = 5,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "btnCloseOFT")] = 6,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "textShopTitle")] = 7,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "textShopDesc")] = 8,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "completion")] = 9,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "iapList")] = 10,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "ShowingAllItems")] = 11,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "StorePageOrderer")] = 12,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "showBtnMore")] = 13,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "startAnimationShown")] = 14,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "iapItems")] = 15,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "cancellationSource")] = 16,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "Successful")] = 17,
				[new FastTokenKey(@"[UserInterface.dll]UserInterface.Screens.IAP", "BackKeyHandler")] = 18
			};
		int result;
		if(!__FastAccessMap.TryGetValue(fastTokenKey, out result))
			result = UIMenu.GetFastAccessToken(fastTokenKey, (level + 1));
		else
			result |= level << 24;
		return result;
	}
    }
}
