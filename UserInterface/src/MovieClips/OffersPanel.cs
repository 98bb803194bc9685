/*
 * Fills a store-offer panel from one IapStoreItem and keeps its countdown running. Init picks a
 * timeline frame from the bundle's contents and fills the header, badge, purchase limit, gold
 * amounts, item slots and prices. It also starts a cancellable background image load through
 * ShowBackground. Unless the player is under a compliance restriction, Init subscribes a per-frame
 * handler that redraws the remaining promotion time and a removal handler that cancels the load
 * and unsubscribes both. The IFastAccess members expose the panel's fields by numeric token;
 * GetFastToken maps type-and-field keys to those numbers and passes unknown keys to IAPControl.
 */
using System;
using System.Linq;
using Ixtarex.Aspects;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Game;
using Game.DataTables;
using Game.Components;
using Game.Rewards;
using System.Runtime.CompilerServices;
using System.Threading;
using Ixtarex.Util;

#pragma warning disable 1591

namespace UserInterface.MovieClips
{
    /// <summary>MovieClip OffersPanel</summary>
    public class OffersPanel
        : IAPControl
        , IFastAccess
    {
        /// <summary>
        /// Number of item slots on the clip, named icon_0 to icon_5 with matching textAmount_N
        /// fields. Init hides every slot that its bundle items do not fill.
        /// </summary>
        private const int NumberOfIcons = 6;
        public MovieClip bg;
        public MovieClip characterRender;
        public UserInterface.Components.UITextField header;
        public Textfield textPercent;
        public Textfield textOldPrice;
        public Textfield textPrice;
        public UserInterface.MovieClips.UITimer timer;
        public Textfield textGoldAmount;
        public Textfield textOldGoldAmount;
        public MovieClip iconGold;
        public MovieClip iconOldGold;
        public MovieClip priceLine;
        public MovieClip amountLine;
        public Textfield textLimited;
        public Textfield textCharacter;
        public IPLogo logo;
        /// <summary>
        /// Moment the countdown runs to. Init sets it from the item, the campaign, or the time
        /// manager's timestamp.
        /// </summary>
        private DateTimeOffset promoEndTime;
        private TimeManager timeManager;
        /// <summary>
        /// Guards the background load. It is replaced on each ShowBackground call and cancelled
        /// when the panel leaves the stage.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Maps assembly-qualified type name plus field name to the tokens 1 to 19 used by the
        /// fast-access switches.
        /// </summary>
        private static Dictionary<FastTokenKey, int /* token */> __FastAccessMap;
        /// <summary>MovieManager constructor</summary>
        public OffersPanel()
            : base(null)
        {
        }
        
        /// <summary>Panel initializer.</summary>
        public void Init(IapStoreItem StoreItem)
        {
            // Stored first because GetCharacterBundleItem and ShowBackground read StoreItem rather
            // than the parameter.
            this.StoreItem = StoreItem;
            timeManager = Root.GetGlobalComponent<TimeManager>();
            this.GotoAndStop("empty");
            var itemCount = StoreItem.BundleItems.Count;
            // Non-null when any bundle item parses to CharacterData. A character takes priority
            // over the item count when the frame is chosen.
            var characterBundleItem = GetCharacterBundleItem();
            if(characterBundleItem != null)
            {
                this.GotoAndStop("character");
            }
            else
            {
                // Without a character, at most 1 item shows "coin", 2 to 5 items show "small", and
                // 6 or more show "large". For example, a 4-item bundle lands on "small".
                if(itemCount <= 1)
                {
                    this.GotoAndStop("coin");
                }
                else
                {
                    if(itemCount <= 5)         
                    {
                        this.GotoAndStop("small");
                    }
                    else
                    {
                        this.GotoAndStop("large");
                    }
                }                
            }

            // Early-unlock packs use one fixed title, while other items use their own name key.
            // Both are uppercased.
            if (StoreItem.IsEarlyUnlock)
            {
                this.header.Label = Root.Instance.Localization.FormatString("UI.EarlyUnlockPack").ToUppercase();
            }
            else
            {
                this.header.Label = Root.Instance.Localization.FormatString(StoreItem.GetName()).ToUppercase();
            }

            this.textLimited.VAlign = this.textPercent.VAlign = TextFormatVAlign.BOTTOM;
            this.textLimited.AntiSpillType = textOldPrice.AntiSpillType = textPrice.AntiSpillType = textPercent.AntiSpillType = AntiSpillType.HORIZONTAL;

            // Restricted players get a fixed badge in place of the discount text. The same check
            // later hides the timer.
            if (IsUnderage())
            {
                textPercent.HtmlText = Root.Instance.Localization.FormatString("UI.UnderAgeSpecialOfferBadge");
            }
            else
            {
                textPercent.SetupIAPBadgeText(StoreItem);
            }

            ShowBackground();

            // The limit line appears only when purchases remain and the item flags it as visible.
            // The remaining count is passed into the localized string.
            if (StoreItem.RemainingPurchaseCount > 0 && StoreItem.IsLimitationVisible)
            {
                this.textLimited.Visible = true;
                textLimited.HtmlText = Root.Instance.Localization.FormatString("UI.LimitedTimePurchase", StoreItem.RemainingPurchaseCount);
            }
            else
            {
                textLimited.Visible = false;
            }

            int slotIndex = 0;

            if (StoreItem.HasBundleItems)
            {
                // Works on a copy, so removing the character and gold entries leaves
                // StoreItem.BundleItems untouched. The entries that remain fill the numbered
                // slots.
                List<BundleItem> bundleItems = StoreItem.BundleItems.ToList();
                // The gold entry is matched by the enum's name string. Only the first match is
                // treated as the gold amount.
                BundleItem coinItem = bundleItems.FirstOrDefault((b) => b.Item == CurrencyType.Gold.ToString());

                if(characterBundleItem != null)
                {
                    bundleItems.Remove(characterBundleItem);
                    textCharacter.HtmlText = Root.Instance.Localization.FormatString("Characters." + characterBundleItem.Item);

                    FlashTools.ShowReward(characterBundleItem.Item, this.characterRender);

                    // The IP logo is shown only when the language code is "en"; otherwise it is
                    // hidden.
                    if (Root.Instance.Localization.Language.LanguageCode != "en")
                    {
                        this.logo.Visible = false;
                    }
                    else
                    {
                        // Parses the same item again to read the character's IPId for the logo.
                        var character = Root.GetGlobalComponent<RewardFacade>().Parse(characterBundleItem.Item) as CharacterData;
                        logo.ShowLogo(character.IPId);

                    }
                }
                
                if (coinItem != null)
                {
                    bundleItems.Remove(coinItem);
                    textGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(coinItem.Quantity);

                    // The old-amount layout applies only on the "coin" frame. Init chooses that
                    // frame only for bundles with at most one item and no character.
                    if (CurrentLabel == "coin")
                    {
                        if (coinItem.HasAmountPromotion)
                        {
                            textOldGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(coinItem.ReplacedQuantity);

                            if (amountLine != null)
                            {
                                // The strike line spans the old amount text with 8 units on each
                                // side, placed as if the text sits at the field's right edge. For
                                // example, X 100, Width 200 and TextWidth 60 give a line at 232
                                // that is 76 wide and ends at 308. The old-gold icon is then
                                // placed to the left of the line.
                                amountLine.Width = textOldGoldAmount.TextWidth + 16;
                                amountLine.X = textOldGoldAmount.X + textOldGoldAmount.Width - textOldGoldAmount.TextWidth - 8;
                                iconOldGold.X = amountLine.X - iconOldGold.Width / 2 - 16;
                            }
                        }
                        else
                        {
                            // Without an amount promotion, the old amount, its icon and its line
                            // are hidden. The current gold icon and text then shift 56 units
                            // toward negative Y.
                            textOldGoldAmount.Visible = iconOldGold.Visible = false;
                            if (amountLine != null) amountLine.Visible = false;
                            iconGold.Y += -56f;
                            textGoldAmount.Y += -56f;
                        }
                    }
                }

                // Remaining entries fill slots in order from 0. slotIndex carries on into the
                // clearing loop below.
                foreach (BundleItem item in bundleItems)
                {
                    SetItem(slotIndex, item);
                    slotIndex++;
                }
            }
            else if (this.StoreItem.ItemType == CurrencyType.Gold.ToString())
            {
                textGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(this.StoreItem.Amount);
                if (this.StoreItem.HasAmountPromotion)
                {
                    textOldGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(this.StoreItem.ReplacedAmount);
                    if (amountLine != null)
                    {
                        amountLine.Width = textOldGoldAmount.TextWidth + 16;
                        amountLine.X = textOldGoldAmount.X + textOldGoldAmount.Width - textOldGoldAmount.TextWidth - 8;
                        iconOldGold.X = amountLine.X - iconOldGold.Width / 2 - 16;
                    }
                }
                else
                {
                    textOldGoldAmount.Visible = iconOldGold.Visible = false;
                    if (amountLine != null) amountLine.Visible = false;
                    iconGold.Y += -56f;
                    textGoldAmount.Y += -56f;
                }
            }

            // Hides every slot from the first unused one up to NumberOfIcons, so empty slots on
            // the clip do not show.
            for (; slotIndex < NumberOfIcons; slotIndex++)
            {
                SetItem(slotIndex, null);
            }

            // Without a price promotion, the old price and its strike line are hidden and the
            // price moves 32 units toward negative Y.
            if (StoreItem.HasPricePromotion)
            {
                textOldPrice.HtmlText = StoreItem.RegularPriceISO;
            }
            else
            {
                textOldPrice.Visible = false;
                if (priceLine != null) priceLine.Visible = false;
                this.textPrice.Y -= 32;
            }

            textPrice.HtmlText = StoreItem.PriceISO;

            if (!IsUnderage())
            {
                // The end time falls back from the item's promotion end, to the IAP manager's
                // campaign end, to the time manager's timestamp when neither string parses.
                if (!DateTimeOffset.TryParse(StoreItem.PromotionEndTime, out promoEndTime))
                {
                    if (!DateTimeOffset.TryParse(GameApplication.Instance.GetSystem<IAPManager>().CampaignEndTime, out promoEndTime))
                    {
                        promoEndTime = timeManager.GetTimeStamp();
                    }
                }

                // Both handlers are added only here; OffersPanel_RemovedFromStage removes them
                // again.
                this.EnterFrame += OffersPanel_EnterFrame;
                this.RemovedFromStage += OffersPanel_RemovedFromStage;
            }
            else
            {
                // Restricted players see no countdown, and no per-frame handler is subscribed.
                this.timer.Visible = false;
            }
        }

        private void ShowBackground()
        {
            // Cancels any load started by an earlier call before starting a new one, so only the
            // newest load is left running. A new source is made even when there is no background
            // to load.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();

            string iris = StoreItem.Background;
            if (string.IsNullOrEmpty(iris))
                return;
            // The load runs without being awaited. The token lets OffersPanel_RemovedFromStage or
            // a later ShowBackground call stop it.
            MoreAsync.FireAndForgetTask(FlashTools.LoadIrisAssetAsync(StoreItem.Background, render, cancellationTokenSource.Token));
        }

        private BundleItem GetCharacterBundleItem()
        {
            // Returns the first bundle item whose reward parses to CharacterData, or null when
            // none does.
            return StoreItem.BundleItems.FirstOrDefault(b => Root.GetGlobalComponent<RewardFacade>().Parse(b.Item) is CharacterData);
        }

        private bool IsUnderage()
        {
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            // Any one of these three restrictions counts as underage.
            return captainPlanet.IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.Zero)
                || captainPlanet.IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.InterventionRequired)
                || captainPlanet.IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.RegionUnderage);
        }

        private void SetItem(int i, BundleItem item)
        {
            // Slot children are looked up by name; for example, slot 2 uses icon_2 and
            // textAmount_2.
            var icon = GetChildByName("icon_" + i) as MovieClip;
            var amount = GetChildByName("textAmount_" + i) as Textfield;
            if (item == null)
            {
                // An empty slot hides both its icon and its amount text, but only when the icon
                // child exists.
                if (icon != null)icon.Visible = amount.Visible = false;
                return;
            }

            FlashTools.ShowReward(item.Item, icon, 1.6f);
            amount.AntiSpillType = AntiSpillType.HORIZONTAL;
            // Timed infinite-lives rewards show their Minutes value as a formatted duration
            // instead of a quantity.
            var settingItem = Root.GetGlobalComponent<RewardFacade>().Parse(item.Item) as LifeManager.InfiniteLivesItemTimeData;
            if (settingItem != null)
            {
                Time duration = Time.FromMinutes(settingItem.Minutes);
                string quantity = Root.Instance.Localization.FormatDuration(duration, 1);
                amount.HtmlText = quantity;
            }
            else
            {
                // All other rewards show their quantity through the common.MultiplyAmount string.
                amount.HtmlText = Root.Instance.Localization.FormatString("common.MultiplyAmount", item.Quantity);
            }
        }

        /// <summary>UI state change method.</summary>
        public override void SetEnable(bool enable) { }

        void OffersPanel_RemovedFromStage(object sender, EventArgs e)
        {
            // Stops any pending background load and detaches both handlers, so the panel stops
            // ticking until Init subscribes again.
            cancellationTokenSource.Cancel();
            this.EnterFrame -= OffersPanel_EnterFrame;
            this.RemovedFromStage -= OffersPanel_RemovedFromStage;
        }

        void OffersPanel_EnterFrame(object sender, EventArgs e)
        {
            // Recomputed every frame from the server-side remaining time, so the label follows the
            // end time without keeping its own clock.
            var timeLeft = timeManager.GetRemainingServerTime(promoEndTime);

            // Once the time runs out, the label stays at a zero duration instead of showing a
            // negative one.
            if (timeLeft.TotalSeconds > 0)
            {
                timer.Label = Root.Instance.Localization.FormatDuration(timeLeft, 2);
            }
            else
            {
                timer.Label = Root.Instance.Localization.FormatDuration(TimeSpan.Zero, 2);
            }

        }

        /// <summary>
        /// Level zero selects one of this class's 19 fields by token. Higher levels are passed up
        /// the chain with the level decremented.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level==0)
                switch (token)
                {
                // Token numbers follow field declaration order and must match GetFastValue and the
                // map in GetFastToken.
                case 1:
                    this.bg = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
                    break;
                case 2:
                    this.characterRender = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
                    break;
                case 3:
                    this.header = (UserInterface.Components.UITextField)value;
                    break;
                case 4:
                    this.textPercent = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 5:
                    this.textOldPrice = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 6:
                    this.textPrice = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 7:
                    this.timer = (UserInterface.MovieClips.UITimer)value;
                    break;
                case 8:
                    this.textGoldAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 9:
                    this.textOldGoldAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 10:
                    this.iconGold = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
                    break;
                case 11:
                    this.iconOldGold = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
                    break;
                case 12:
                    this.priceLine = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
                    break;
                case 13:
                    this.amountLine = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
                    break;
                case 14:
                    this.textLimited = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 15:
                    this.textCharacter = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 16:
                    this.logo = (UserInterface.MovieClips.IPLogo)value;
                    break;
                // Unboxes to DateTimeOffset, so a null value throws here instead of being stored.
                case 17:
                    this.promoEndTime = (System.DateTimeOffset)value;
                    break;
                case 18:
                    this.timeManager = (Game.Components.TimeManager)value;
                    break;
                case 19:
                    this.cancellationTokenSource = (System.Threading.CancellationTokenSource)value;
                    break;
                default: throw new FastAccessException(token);
                }
            else 
                base.StackSetFastValue( token, --level, value);
        }
        
        /// <summary>
        /// Mirrors SetFastValue with the same token numbers, returning each field's current value,
        /// with promoEndTime boxed.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level==0)
                switch (token)
                {
                case 1:
                    return this.bg;
                case 2:
                    return this.characterRender;
                case 3:
                    return this.header;
                case 4:
                    return this.textPercent;
                case 5:
                    return this.textOldPrice;
                case 6:
                    return this.textPrice;
                case 7:
                    return this.timer;
                case 8:
                    return this.textGoldAmount;
                case 9:
                    return this.textOldGoldAmount;
                case 10:
                    return this.iconGold;
                case 11:
                    return this.iconOldGold;
                case 12:
                    return this.priceLine;
                case 13:
                    return this.amountLine;
                case 14:
                    return this.textLimited;
                case 15:
                    return this.textCharacter;
                case 16:
                    return this.logo;
                case 17:
                    return this.promoEndTime;
                case 18:
                    return this.timeManager;
                case 19:
                    return this.cancellationTokenSource;
                default: throw new FastAccessException(token);
                }
            else 
                return base.StackGetFastValue( token, --level);
        }
        
        /// <summary>
        /// Synchronized locks on the type, so the lazy map creation and the lookup are serialized
        /// across callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            // Created once with capacity 19, one entry per field token.
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(19)
                {
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "bg"), 1
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "characterRender"), 2
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "header"), 3
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textPercent"), 4
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textOldPrice"), 5
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textPrice"), 6
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "timer"), 7
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textGoldAmount"), 8
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textOldGoldAmount"), 9
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "iconGold"), 10
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "iconOldGold"), 11
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "priceLine"), 12
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "amountLine"), 13
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textLimited"), 14
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "textCharacter"), 15
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "logo"), 16
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "promoEndTime"), 17
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "timeManager"), 18
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.OffersPanel", "cancellationTokenSource"), 19
                    },
                };
                
            int token;
            // A key not found here is resolved by IAPControl at level+1. A hit gets its level in
            // bits 24 and up: for example, "timer" at level 1 gives 7 | (1 << 24) = 16777223.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = IAPControl.GetFastToken(fastTokenKey, level+1);
            else token |= level << 24;
            return token;
        }
    }
}
#pragma warning restore 1591
