/*
 * A tappable button that rotates through the icons of a list of store items, showing one unexpired
 * item at a time with a countdown to its promotion end. SetIcons must run first: it stores the
 * list and the time manager, subscribes the tap and frame handlers that read them, rebuilds the
 * icon renders and starts the rotation. The rotation is a chain of delayed ChangeIcon calls that
 * all share one cancellation token; each call fades icons, moves to the next unexpired item and
 * schedules the next call. The frame handler writes the time left until promoEndTime into the
 * timer, and GetPromoEndTime recomputes that value whenever the current item changes. When no
 * unexpired item remains, or the countdown reaches zero, UpdateOfferVisibilityAction is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Characters.Utils;
using Game.Components;
using Game.Tracking;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;
using UserInterface.MainMenuCommands;

namespace UserInterface.MovieClips
{
    public class ButtonOffers : UIButton
    {
        /// <summary>
        /// Interval in milliseconds passed to Tween.DelayedCall between icon changes.
        /// </summary>
        private const float IconChangeDelay = 5000; // 5 seconds

        public MovieClip hitzone;
        public MovieClip iconContainer;
        public UITimer timer;
        public MovieClip iconNotification;

        public ShowOffersCommand ShowOffersCommand { get; set; }

        public Action UpdateOfferVisibilityAction { get; set; }

        /// <summary>
        /// Index into both iapStoreItems and icons, which are built in the same order; -1 means no
        /// item is unexpired.
        /// </summary>
        private int currentIconIndex;
        private List<ButtonOffersRender> icons;
        /// <summary>
        /// DateTimeOffset.MaxValue means no end time was found, and the timer is then hidden.
        /// </summary>
        private DateTimeOffset promoEndTime;
        /// <summary>
        /// Shared by every scheduled ChangeIcon call, so invoking it stops the whole rotation
        /// chain.
        /// </summary>
        private TweenCancellationToken cancellationToken = new TweenCancellationToken();

        private TimeManager timeManager;
        private List<IapStoreItem> iapStoreItems;

        private Sprite stars = null;

        public ButtonOffers()
        {
            AddedToStage += ButtonOffers_AddedToStage;
            RemovedFromStage += ButtonOffers_RemovedFromStage;
            icons = new List<ButtonOffersRender>();
        }

        private void ButtonOffers_AddedToStage(object sender, EventArgs e)
        {
            Vector3 scale = new Vector3(0.25f, 0.25f, 0.25f);
            // Detaches the sprite from an earlier stage entry so that repeated add and remove
            // cycles don't stack copies.
            stars?.Parent?.RemoveChild(stars);
            stars = new Sprite();
            stars.Scale = scale;
            AddChild(stars);
            FlashTools.LoadTemplate(stars, "Templates/UIParticles/ItemStars.tx");

            // The badge is hidden while the Violence compliance restriction is present.
            iconNotification.Visible = !IsUnderage();
        }

        public void SetIcons(List<IapStoreItem> iapStoreItems)
        {
            this.iapStoreItems = iapStoreItems;
            // Cancels pending ChangeIcon calls from a previous SetIcons, then resets the token so
            // the new chain can run.
            cancellationToken.Invoke();
            cancellationToken.Reset();
            // Removing before adding leaves one tap subscription however often SetIcons is called.
            TouchTap -= ButtonOffers_TouchTap;
            TouchTap += ButtonOffers_TouchTap;
            timeManager = Root.GetGlobalComponent<TimeManager>();

            foreach (var i in icons)
            {
                i.Parent?.RemoveChild(i);
            }

            icons.Clear();

            // Searching from -1 starts at index 0, so the first unexpired item is shown; an empty
            // or fully expired list gives -1 and no renders are built.
            currentIconIndex = NextIconIndex(-1);

            if (currentIconIndex >= 0)
            {
                promoEndTime = GetPromoEndTime();

                // A render is built for every item, expired or not, so that indices match
                // iapStoreItems; only the current one starts opaque.
                for (int i = 0; i < iapStoreItems.Count; i++)
                {
                    var shopItem = iapStoreItems[i];
                    // OfferIcon is preferred, falling back to Icon when it is null or empty.
                    var itemRender = new ButtonOffersRender(string.IsNullOrEmpty(shopItem.OfferIcon) ? shopItem.Icon : shopItem.OfferIcon);
                    icons.Add(itemRender);
                    itemRender.Name = "render_" + i;
                    itemRender.X = hitzone.X;
                    itemRender.Y = hitzone.Y + 50;
                    iconContainer.AddChild(itemRender);
                    itemRender.Alpha = (i == currentIconIndex) ? 1 : 0;
                }

                // The countdown runs only when an end time exists and the Violence restriction is
                // absent.
                if (promoEndTime != DateTimeOffset.MaxValue && !IsUnderage())
                {
                    EnterFrame += ButtonOffers_EnterFrame;
                    timer.Visible = true;
                }
                else
                {
                    timer.Visible = false;
                }

                // With one item there is nothing to rotate, so no delayed call is scheduled.
                if (iapStoreItems.Count > 1)
                {
                    Tween.DelayedCall(IconChangeDelay, ChangeIcon, null, cancellationToken);
                }
            }
        }

        /// <summary>
        /// The tap is tracked whenever an item is current, even if the command is missing or the
        /// item has expired since the last rotation.
        /// </summary>
        private async void ButtonOffers_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (currentIconIndex >= 0)
            {
                Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.SPECIAL_OFFER_TAPPED);

                if (ShowOffersCommand != null && !iapStoreItems[currentIconIndex].IsExpired())
                {
                    var parameters = new ShowOffersCommand.Parameters
                    {
                        IapStoreItems = iapStoreItems,
                        CurrentIconIndex = currentIconIndex
                    };
                    await ShowOffersCommand.ExecuteAsync(parameters);
                }
            }
        }

        /// <summary>
        /// The frame handler is detached while the icons change and reattached only after the timer
        /// has faded out, so the label stops updating during the transition.
        /// </summary>
        private void ChangeIcon(object param)
        {
            EnterFrame -= ButtonOffers_EnterFrame;

            // Off the display list nothing happens and no new call is scheduled, which ends the
            // rotation.
            if (Parent != null)
            {
                Tween.To(icons[currentIconIndex], 500, new { Alpha = 0f });
                // Example: with three items, item 2 expired and current 1, the search from 2 finds
                // nothing and wraps to 0.
                currentIconIndex = NextIconIndex(currentIconIndex);

                if (currentIconIndex >= 0)
                {
                    Tween.To(timer, 250, new TweenProperties(new { Alpha = 0f })
                    {
                        OnComplete = _ =>
                        {
                            // Re-read when the 250 ms fade completes, because SetIcons may have
                            // changed the index in the meantime.
                            if (currentIconIndex >= 0)
                            {
                                if (Parent != null)
                                {
                                    EnterFrame += ButtonOffers_EnterFrame;
                                }

                                promoEndTime = GetPromoEndTime();
                                timer.Visible = promoEndTime != DateTimeOffset.MaxValue && !IsUnderage();
                                Tween.To(timer, 250, new { Alpha = 1f });
                            }
                        }
                    });

                    Tween.To(icons[currentIconIndex], 500, new { Alpha = 1f });
                    Tween.DelayedCall(IconChangeDelay, ChangeIcon, null, cancellationToken);
                }
                else
                {
                    // No unexpired item is left, so the owner refreshes visibility and the chain
                    // stops.
                    UpdateOfferVisibilityAction?.Invoke();
                }
            }
        }

        /// <summary>
        /// The item's own PromotionEndTime wins. Otherwise the IAPManager campaign end is used, and
        /// MaxValue if that fails to parse. The item string goes through Parse, which throws on bad
        /// text, while the campaign string uses TryParse.
        /// </summary>
        private DateTimeOffset GetPromoEndTime()
        {
            DateTimeOffset result;

            if (iapStoreItems[currentIconIndex]?.PromotionEndTime != null)
            {
                result = DateTimeOffset.Parse(iapStoreItems[currentIconIndex].PromotionEndTime);
            }
            else if (!DateTimeOffset.TryParse(GameApplication.Instance.GetSystem<IAPManager>().CampaignEndTime, out result))
            {
                result = DateTimeOffset.MaxValue;
            }

            return result;
        }

        /// <summary>
        /// Searches forward from index+1 and wraps to the start. It can return index itself when
        /// that is the only unexpired item, and returns -1 when none is.
        /// </summary>
        private int NextIconIndex(int index)
        {
            int nextIconIndex = -1;
            int searchIndex = index + 1;

            // The bound check keeps FindIndex from throwing when index is the last position.
            if (searchIndex < iapStoreItems.Count)
            {
                nextIconIndex = iapStoreItems.FindIndex(searchIndex, item => !item.IsExpired());
            }

            if (nextIconIndex < 0)
            {
                nextIconIndex = iapStoreItems.FindIndex(0, item => !item.IsExpired());
            }

            return nextIconIndex;
        }

        private void ButtonOffers_EnterFrame(object sender, EventArgs e)
        {
            var time = timeManager.GetRemainingServerTime(promoEndTime);
            if (time.TotalSeconds > 0)
            {
                timer.Label = Root.Instance.Localization.FormatDuration(time);
            }
            else
            {
                // While the remaining time stays at or below zero, this branch runs and invokes
                // the action on every frame.
                timer.Label = Root.Instance.Localization.FormatDuration(TimeSpan.Zero);

                // Refresh IDLE Offer Flyout status, as the offer is no longer valid
                UpdateOfferVisibilityAction?.Invoke();
            }
        }

        /// <summary>
        /// The handler removes itself, so it runs for the first removal only; AddedToStage does not
        /// subscribe it again.
        /// </summary>
        private void ButtonOffers_RemovedFromStage(object sender, EventArgs e)
        {
            TouchTap -= ButtonOffers_TouchTap;
            EnterFrame -= ButtonOffers_EnterFrame;
            RemovedFromStage -= ButtonOffers_RemovedFromStage;
        }

        /// <summary>
        /// Reports whether the Violence compliance restriction is present; this hides the badge and
        /// the countdown.
        /// </summary>
        private bool IsUnderage()
        {
            return GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().IsRestrictionPresent(Ixtarex.CaptainPlanet.CaptainPlanet.CompliancyRestriction.Violence);
        }
    }
}
