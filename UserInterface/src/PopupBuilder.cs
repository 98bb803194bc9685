/*
 * Creates and pushes the system popups for network, update, ban and entitlement states. Each popup
 * gets an integer priority taken from EPopupPriority. ShowPriorityPopup is the shared builder for
 * generic popups. Most callers then attach buttons whose handlers complete a TaskCompletionSource.
 * A RemovedFromStage handler, where present, cancels that source if the popup disappears before
 * any button result was recorded. Continuations run asynchronously, so completing the source never
 * runs awaiting code inline inside a button handler.
 */
using Game.Components;
using Game.Online;
using Game.Tracking;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Threading.Tasks;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface
{
    class PopupBuilder
    {
        /// <summary>
        /// Values count up from 1 in declaration order, so Reconnect is 1 and RequireDlc is 8.
        /// </summary>
        public enum EPopupPriority
        {
            Reconnect = 1,
            Maintenace,
            Update,
            Ban,
            NoInternet,
            MandatoryUpdate,
            Blocked,
            RequireDlc,
        }

        /// <summary>
        /// The returned task completes with true on the first OK tap; later taps are ignored by
        /// TrySetResult. The OK handler logs the tap and opens the game update page but leaves the
        /// popup on screen. No removal handler is attached, so this task never cancels.
        /// </summary>
        public static Task ShowMandatoryUpdatePopup(string msg)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.MANDATORY_UPDATE_POP_UP_DISPLAYED);

            var popup = ShowPriorityPopup(msg, PopupBuilder.EPopupPriority.MandatoryUpdate.ToInt());
            Action okAction = () => GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.GameUpdate);
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var buttons = new[] {
                    new UIButtonDescriptor(
                        "btnOK",
                        "UI.OK",
                        (object sender, TouchEventArgs touchEvent) => { Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.MANDATORY_UPDATE_POP_UP_UPDATE_TAPPED); okAction(); completion.TrySetResult(true); }
                    )
                };
            popup.AddButtons(buttons);
            return completion.Task;
        }

        public static bool ShowBanPopup(string banMessage)
        {
            // Returns to the splash before pushing the ban popup. Always returns true.
            Root.Instance.PopToSplash();
            var banPopup = new Ban(banMessage);
            banPopup.Priority = EPopupPriority.Ban.ToInt();
            Root.Instance.PushPopup(banPopup);

            return true;
        }

        /// <summary>
        /// The caller owns the completion source, and the popup is given it directly, so the caller
        /// decides how to await the result.
        /// </summary>
        public static void ShowNoInternetRetryPopup(TaskCompletionSource<bool> completion, string message)
        {
            var popup = new PostProgressNoInternet(message, "UI.PostProgressNoInternetTitle", false, true, completion);
            popup.Priority = EPopupPriority.NoInternet.ToInt();
            Root.Instance.PushPopup(popup);
        }

        public static Screens.PopupGeneric ShowPriorityPopup(string msg, int priority, bool showCloseButton = false)
        {
            // Only an Android mandatory-update popup uses the one-argument constructor. Every
            // other platform and priority uses the two-argument form; for example, an iOS
            // mandatory update takes the second branch.
            Screens.PopupGeneric popup =
                (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android && priority == PopupBuilder.EPopupPriority.MandatoryUpdate.ToInt())
                ? new Screens.PopupGeneric(false) :
                new Screens.PopupGeneric(false, true);

            // The priority is assigned before the push, so it is already set when PushPopup
            // receives the popup.
            popup.Priority = priority;
            Root.Instance.PushPopup(popup);
            popup.SetText(msg);
            popup.ShowCloseButton(showCloseButton);
            return popup;
        }

        /// <summary>
        /// Fire-and-forget: a caller cannot await the result. The only visible effect is a
        /// reconnect attempt after Retry is pressed.
        /// </summary>
        public static async void ShowReconnectPopup(string message)
        {
            Screens.PopupGeneric popup = ShowPriorityPopup(message, EPopupPriority.Reconnect.ToInt());
            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool completitionResult = false;

            var buttons = new[] {
                    new UIButtonDescriptor(
                        "btnRetry",
                        "UI.Retry",
                        (object sender, TouchEventArgs touchEvent) => {
                            Root.Instance.Stage.World.Context.Post(x => {
                                // The flag must be set before RemovePopup. Removal raises
                                // RemovedFromStage, which would otherwise cancel the task instead
                                // of letting it complete with true.
                                completitionResult = true;
                                Root.Instance.RemovePopup(popup);
                                completion?.TrySetResult(completitionResult);
                            }, null);
                        }
                    )
                };
            popup.AddButtons(buttons);

            popup.RemovedFromStage += (object sender, EventArgs e) =>
            {
                if (!completitionResult) completion?.TrySetCanceled(); // If popup was removed by external force
            };

            bool pressed = false;
            try
            {
                // A popup removed by any other route cancels the task. That cancellation is
                // swallowed here, leaving pressed false, so no reconnect happens.
                pressed = await completion.Task;
            }
            catch (TaskCanceledException) { }

            if (pressed)
            {
                var easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
                easyOnline.EasyConnect(false);
            }
        }

        public static void ShowUpdatePopup(string message)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.OPTIONAL_UPDATE_POP_UP_DISPLAYED);

            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Null means no button has answered yet. This is how the removal handler tells an
            // external close apart from a No or Yes answer.
            bool? completionResult = null;

            var popup = ShowPriorityPopup(message, EPopupPriority.Update.ToInt());

            // Logs the choice and records it before posting the removal. The removal then sees a
            // recorded value and completes with that value rather than cancelling.
            void RemovePopupAndComplete(bool result)
            {
                if (result)
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.OPTIONAL_UPDATE_UPDATE);
                else
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.OPTIONAL_UPDATE_CANCEL);
                completionResult = result;
                GameApplication.Instance.Context.Post(_ => {
                    Root.Instance.RemovePopup(popup);
                    completion?.TrySetResult(completionResult.Value);
                }, null);
            }

            popup.RefreshText(message, true);
            var buttons = new[] {
                    new UIButtonDescriptor(
                        "btnNo",
                        "UI.No",
                        (object sender, TouchEventArgs touchEvent) => RemovePopupAndComplete(false),
                        colorType: UIButtonDescriptor.ColorType.RED
                    ),
                    new UIButtonDescriptor(
                        "btnYes",
                        "UI.Yes",
                        (object sender, TouchEventArgs touchEvent) =>
                        {
                            // we need to jump over to engine thread because this callback is executing on UI thread
                            Root.Instance.Stage.World.Context.Post(x => {
                                // Yes runs this after a post to the world context, which posts
                                // again to the application context. The browser opens right after
                                // the logging and recording, before that second post runs.
                                RemovePopupAndComplete(true);
                                GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.GameUpdate);
                            }, null);
                        }
                    )
                };
            popup.AddButtons(buttons);
            // Index 0 matches btnNo's position in the buttons array.
            popup.BackKeyHandlerIdx = 0;
            popup.RemovedFromStage += (object sender, EventArgs e) =>
            {
                if (!completionResult.HasValue) completion?.TrySetCanceled(); // If popup was removed by external force
            };
        }

        /// <summary>
        /// Every member besides this empty constructor is static.
        /// </summary>
        public PopupBuilder()
        {
        }
    }
}
