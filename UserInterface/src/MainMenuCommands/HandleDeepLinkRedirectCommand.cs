/*
 * Turns pending deep-link redirections into menu redirections on the top menu. Each stored link's
 * redirect value is classified: event links open the active event, offer links open the offers
 * screen when offers can be shown, and other values are marked handled without action. CanExecute
 * runs the same classification on unhandled links without changing them, while ExecuteAsync marks
 * links as it goes and follows at most one redirection per call.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Firebase;
using Game.Scripts;
using Game.Tracking;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Redirections;
using static UserInterface.Screens.EventMain;

namespace UserInterface.MainMenuCommands
{
    public class HandleDeepLinkRedirectCommand : AsyncCommand
    {
        private readonly ShowOffersCommand showOffersCommand;

        public HandleDeepLinkRedirectCommand(ShowOffersCommand showOffersCommand)
        {
            this.showOffersCommand = showOffersCommand ?? throw new ArgumentNullException(nameof(showOffersCommand));
        }

        public override bool CanExecute()
        {
            var firebase = Root.GetGlobalComponent<FirebaseGameComponent>();
            // Redirections need a UIMenu on top of the stack; any other top screen disables the
            // command.
            var menu = Root.Instance.MenuStack.Top as UIMenu;
            if ((firebase == null) || (menu == null))
                return false;

            // Builds the redirection only to test it, so an offer link can make this true only
            // when the offers command can execute and a non-empty item list exists.
            return firebase.Redirections.Any(kv =>
            {
                if (!kv.Value.Handled)
                {
                    GetRedirection(kv.Value, out Redirection redirection);
                    return redirection != null;
                }

                return false;
            });
        }

        public override async Task ExecuteAsync()
        {
            var firebase = Root.GetGlobalComponent<FirebaseGameComponent>();
            var topMenu = Root.Instance.MenuStack.Top as UIMenu;
            if ((firebase == null) || (topMenu == null))
                return;

            //never modify collection in for loop
            foreach (var kv in firebase.Redirections.ToArray())
            {
                bool handled = GetRedirection(kv.Value, out Redirection redirection);
                // Unresolved offer links are left unhandled and are retried on a later execution.
                if (handled)
                {
                    kv.Value.Handled = handled;
                }

                if (redirection != null)
                {
                    if (redirection is TLERedirection)
                    {
                        Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.EVENT_REDIRECT);
                    }
                    else if (redirection is Screens.Offers.Redirection)
                    {
                        Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.OFFER_REDIRECT);
                    }

                    await topMenu.RedirectionTask(redirection);
                    // Stops after the first redirection; links after it keep their state, while
                    // earlier links without a redirection stay marked handled.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns whether the link is consumed, separately from the redirection it produced. A
        /// null or missing redirect value fails both prefix tests and falls through to the last
        /// branch, so it is consumed with no redirection.
        /// </summary>
        private bool GetRedirection(DynamicLinkHolder dynamicLink, out Redirection redirection)
        {
            redirection = null;
            bool handled = false;

            string link = dynamicLink.Get("redirect");
            if (link?.StartsWith("event_") ?? false)
            {
                redirection = new TLERedirection()
                {
                    ToActiveEvent = true
                };

                handled = true;
            }
            else if (link?.StartsWith("offer_") ?? false)
            {
                if (showOffersCommand.CanExecute(null))
                {
                    // Strips the prefix, so a redirect value of offer_abc looks up the entry id
                    // abc.
                    var id = link.Substring("offer_".Length);
                    var parameter = GetOffersRedirectionParameter(id);
                    // An empty item list leaves the link unhandled and gives no redirection.
                    if (parameter.IapStoreItems.Any())
                    {
                        redirection = new Screens.Offers.Redirection(parameter);
                        handled = true;
                    }
                }
            }
            else
            {
                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Narrows the offers screen to the entry with the given id; when no entry matches, all
        /// offer items are shown instead, starting at icon index 0.
        /// </summary>
        private ShowOffersCommand.Parameters GetOffersRedirectionParameter(string id)
        {
            List<Ixtarex.CaptainPlanet.IapStoreItem> storeItems = null;

            var item = showOffersCommand.GetOfferItems().FirstOrDefault(i => i.EntryId == id);
            if (item == null)
            {
                storeItems = showOffersCommand.GetOfferItems();
            }
            else
            {
                storeItems = new List<Ixtarex.CaptainPlanet.IapStoreItem>() { item };
            }

            var commandParameter = new ShowOffersCommand.Parameters()
            {
                CurrentIconIndex = 0,
                IapStoreItems = storeItems
            };

            return commandParameter;
        }
    }
}
