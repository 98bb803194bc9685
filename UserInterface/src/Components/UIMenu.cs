/*
 * Provides base behavior for full-screen menus and for a variant backed by save data. UIMenu hooks
 * its own layout, stage and focus events in the constructor. Layout resizes a child named bg and
 * anchors a btnClose. Stage entry and exit pause and resume the game when PausesGame is overridden
 * to true. Each focus gain swaps in a fresh task that HandleRedirections completes, and back-key
 * presses go to the control from BackKeyHandler when it can take taps, otherwise to a
 * cannot-go-back message or an app minimize. UIPermanentMenu loads its save data from player
 * storage when added to stage and writes it back when removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Game.Components;
using Game.Online;
using Game.Scripts.Events;
using UserInterface.Redirections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Ixtarex.Firebase.Crashlytics;
using Game.SaveData;

namespace UserInterface.Components
{
    public class UIMenu : Menu, IBackKeyHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Subclasses override BackKeyHandler and PausesGame; the base returns null and false, so
        /// by default the back key never taps a control and the game keeps running.
        /// </summary>
        public virtual InteractiveObject BackKeyHandler
        {
            get
            {
                return null;
            }
        }

        public virtual bool PausesGame
        {
            get
            {
                return false;
            }
        }

        public int Priority
        {
            get;
            set;
        } = 0;

        public RedirectionHandler RedirectionHandler { get; } = new RedirectionHandler();

        /// <summary>
        /// When false, a subclass must call HandleRedirections itself, or WhenRedirectionReady
        /// stays pending after a focus gain until the next focus gain cancels it.
        /// </summary>
        protected bool HandleRedirectionsOnFocusIn
        {
            get;
            set;
        } = true;

		/// <summary>
		/// The field is read on each access, so a caller that took the task before a later focus
		/// gain holds the old, cancelled task.
		/// </summary>
		public Task WhenRedirectionReady => handleRedirectionsCompletionSource.Task;

		private TaskCompletionSource<bool> handleRedirectionsCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public event PropertyChangedEventHandler PropertyChanged;

        [PreserveAttribute]
        public UIMenu()
        {
            // Dispose detaches these handlers; PausesGame is checked when each event fires, not
            // when subscribing.
            LayoutBegin += LayoutingDelegate;
            AddedToStage += HandlePause;
            RemovedFromStage += HandleResume;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
			FirebaseCrashlytics.Instance.Log("ViewStack changed: " + Name + " added to stage");
            base.OnAddedToStage(sender, e);
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
		FirebaseCrashlytics.Instance.Log($"ViewStack changed: {Name} got focus because of {actionArgs.Action} {actionArgs.Target}");
            // Cancels anyone still awaiting the previous focus cycle, and the new source is
            // created before base.OnFocusIn so code run there already sees the new task.
            handleRedirectionsCompletionSource?.TrySetCanceled();
            handleRedirectionsCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            base.OnFocusIn(actionArgs);
            if (HandleRedirectionsOnFocusIn) {
	            HandleRedirections();
            }
        }

        public override void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs)
        {
			FirebaseCrashlytics.Instance.Log($"ViewStack changed: {Name} lost focus because of {actionArgs.Action} {actionArgs.Target}");
            base.OnFocusOut(actionArgs);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
			FirebaseCrashlytics.Instance.Log("ViewStack changed: " + Name + " removed from stage");
            base.OnRemovedFromStage(sender, e);
        }

        /// <summary>
        /// Returns true and raises PropertyChanged with the calling member's name only when the
        /// default equality comparer finds a difference; for example, setting an int field that
        /// holds 5 to 5 returns false and raises nothing.
        /// </summary>
        protected bool NotifySet<TValue>(ref TValue field, TValue value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (!EqualityComparer<TValue>.Default.Equals(field, value)) {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                return true;
            }
            return false;
        }

        private void HandlePause(object sender, EventArgs args)
        {
            if (PausesGame)
            {
                Root.GetGlobalComponent<PauseComponent>()?.PauseGame();
            }
        }

        private void HandleResume(object sender, EventArgs args)
        {
            if (PausesGame)
            {
                Root.GetGlobalComponent<PauseComponent>()?.ResumeGame();
            }
        }

        public void Redirect(Redirection redirection)
        {
            // Starts the redirection without waiting for it; RedirectionTask returns the same work
            // as an awaitable task.
            MoreAsync.FireAndForgetTask(new RedirectionTask().Run(redirection));
        }

        public Task RedirectionTask(Redirection redirection)
        {
            return new RedirectionTask().Run(redirection);
        }

        protected bool HandleRedirections()
        {
            // The result reports whether a redirection is pending, but the ready task completes
            // either way, on the source created by the latest OnFocusIn.
            var hasRedirection = Root.Instance.Redirection != null;
            handleRedirectionsCompletionSource.SetResult(true);
            return hasRedirection;
        }

        private void LayoutingDelegate(object sender, EventArgs e)
        {
            // Runs at the start of each layout pass; a child that is missing or of another type is
            // skipped.
            var bg = GetChildByName("bg") as MovieClip;

            if (bg != null)
            {
                FlashTools.ResizeAndCenterBg(bg);
            }

            var btnClose = GetChildByName("btnClose") as UIButton;

            if (btnClose != null)
            {
                btnClose.Anchor(VerticalAnchor.TOP, Root.CloseButtonDistance);
                btnClose.Anchor(HorizontalAnchor.CENTER, 0);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            LayoutBegin -= LayoutingDelegate;
            AddedToStage -= HandlePause;
            RemovedFromStage -= HandleResume;
        }

        /// <summary>
        /// A mandatory tutorial or a null or blocked handler falls to the else branch; while a
        /// transition cover is up the press is ignored entirely.
        /// </summary>
        void IBackKeyHandler.BackKeyReleased()
        {
	        // don't respond if mandatory tutorial
	        if (!Tutorial.IsMandatoryTutorial && CanHandleBackKey()) {
		        if (Root.Instance.isInTransitionCover) return;
		        BackKeyHandler.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TOUCH_TAP, true, true));
	        } else {
		        // In the fallback, a mandatory update minimizes the app instead of showing the
		        // cannot-go-back message.
		        var playerSave = Root.GetGlobalComponent<PlayerSave>();
		        if (playerSave.SaveData.IsMandatoryUpdate) {
			        PlatformInfo.Minimize();
		        } else {
			        Root.Instance.ShowCannotGoBack();
		        }
	        }
        }

        private bool CanHandleBackKey()
        {
            // The handler qualifies only when it is visible and mouse enabled, the UI cover is
            // hidden and no ancestor has MouseChildren turned off.
            if (BackKeyHandler != null &&
                BackKeyHandler.Visible &&
                BackKeyHandler.MouseEnabled &&
                !Layers.UICover.Visible)
            {
                // Verify parent are not disabled
                for (DisplayObjectContainer parent = BackKeyHandler.Parent; parent != null; parent = parent.Parent)
                {
                    if (!parent.MouseChildren)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The default hides nothing and returns an already completed task.
        /// </summary>
        public virtual Task HideUIElements(bool HideTopbar = true) { return Task.FromResult(true); }

        /// <summary>
        /// Passes this menu as the state for both posted callbacks.
        /// </summary>
        public void HandleNoInternet(Action onSuccess = null, Action onFail = null, string locID = "UI.ShopNoInternetDesc")
            => HandleNoInternet(this, onSuccess, onFail, locID);

        /// <summary>
        /// Both callbacks run on the world's synchronization context. When the internet check
        /// passes and the status is ONLINE, only onSuccess runs. Otherwise an OK popup shows the
        /// locID text when there is no internet, or a connection error text; a SWITCH status is
        /// then acknowledged, and any other status triggers EasyConnect(false).
        /// </summary>
        public static void HandleNoInternet(object state, Action onSuccess = null, Action onFail = null, string locID = "UI.ShopNoInternetDesc")
        {
            (Root.Instance.Stage.World.Context).Post(async _ =>
            {
                var isInternetAvailable = await EasyOnlineComponent.IsInternetAvailable();
                var connectionStatus = Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus;
                if (isInternetAvailable && connectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE) {
                    onSuccess?.Invoke();
                    return;
                }

                // Handed to the popup; onFail runs once this task completes, and a cancelled task
                // skips onFail without error.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                var showOk = Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup;
                if (!isInternetAvailable) {
                    showOk?.Invoke(tcs, Root.Instance.Localization.FormatString(locID), true, null);
                } else if (connectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE) {
                    showOk?.Invoke(tcs, Root.Instance.Localization.FormatString("UI.ConnectionError"), true, null);
                    if (connectionStatus == EasyOnlineComponent.EConnectionStatus.SWITCH) {
                        Root.GetGlobalComponent<EasyOnlineComponent>().AckingOnlineSwitch();
                    } else {
                        Root.GetGlobalComponent<EasyOnlineComponent>().EasyConnect(false);
                    }
                }

                (Root.Instance.Stage.World.Context).Post(async arg =>
                {
                    try {
                        await tcs.Task;
                        onFail?.Invoke();
                    } catch (OperationCanceledException) {
                    }
                }, state);
            }, state);
        }
    }

    /// <summary>
    /// TSaveData needs a parameterless constructor so that Clear and stage entry can create fresh
    /// instances.
    /// </summary>
    public class UIPermanentMenu<TSaveData> : UIMenu, IPermanentComponent where TSaveData : BaseSaveData, new()
    {
        public BaseSaveData PermanentData
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to the runtime subclass name rather than UIPermanentMenu.
        /// </summary>
        public virtual string SerializedName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public TSaveData SaveData
        {
            get
            {
                // Null when PermanentData is null or holds a different BaseSaveData type.
                return PermanentData as TSaveData;
            }
        }

        bool IPermanentComponent.IsStarted
        {
            get
            {
                return true;
            }
        }

        public void Clear() {
            PermanentData = new TSaveData();
        }

        public virtual void OnAfterDeserialize()
        {

        }

        public virtual void OnBeforeSerialize()
        {

        }

        public virtual bool ShouldSerialize()
        {
            return true;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // Reset persistent data
            PermanentData = new TSaveData();

            // Deserialize save data with this screen name
            Root.GetGlobalComponent<PlayerSaveStorage>().Deserialize(this);
        }

        /// <summary>
        /// Saving on removal pairs with loading on addition, so the data carries over between stage
        /// visits.
        /// </summary>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Serialize and Save data with this screen name
            Root.GetGlobalComponent<PlayerSaveStorage>().Serialize(this);

            base.OnRemovedFromStage(sender, e);
        }
    }
}
