/*
 * Asks the player whether to download a set of content installations, then shows download progress
 * until each tracked installation reports it has finished. Construction keeps only installations
 * whose first asset file is not already mounted, and seeds per-asset-set progress and result maps
 * from them. While the screen is on stage it listens to each kept installation's progress and
 * finished events. ShowState swaps the panel frame and re-binds the button handlers for it. When
 * no result is still InProgress the screen closes itself, and the optional TaskCompletionSource
 * receives true only if every result is Success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tracking;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Manhattan;
using UserInterface.Components;
using UserInterface.MovieClips;
using static Game.Tracking.GameTrackingComponent;

namespace UserInterface.Screens
{
    public class DownloadContent : UIMenu
    {
        [FastAccess] public TemplateBg bg;
        [FastAccess] public Ixtarex.Engine.UI.Flash.Display.MovieClip bgCover;
        [FastAccess] public Ixtarex.Engine.UI.Flash.Text.Textfield textTitle;
        [FastAccess] public DownloadContentPanel panel;
        [FastAccess] public UIButton btnClose;
        private List<Installation> installations;
        /// <summary>
        /// Bytes downloaded so far for each asset set, overwritten by OnProgress and summed to
        /// drive the progress bar.
        /// </summary>
        private Dictionary<AssetSet, ulong> progresses;
        /// <summary>
        /// Outcome for each asset set. Every added installation starts as InProgress, and
        /// OnFinished closes the screen once none is left in that state.
        /// </summary>
        private Dictionary<AssetSet, InstallationResult> results;
        /// <summary>
        /// Combined size of the installations actually kept, so already mounted content is excluded
        /// from the size shown to the player.
        /// </summary>
        private ulong sizeInBytes;
        /// <summary>
        /// Size of every active installation in DlcManager, shown only in the "download all" helper
        /// text.
        /// </summary>
        private ulong totalSizeInBytes;
        private TaskCompletionSource<bool> completion;
        private bool forceDownload;
        private bool fontDownload;
        private string titleLocId;

        /// <summary>
        /// forceDownload selects the AskForceDownload and ForceProgress states, which hide the
        /// close button, and it also sets IsKeepingBelowVisible.
        /// </summary>
        public DownloadContent(IEnumerable<Installation> installations, TaskCompletionSource<bool> completion = null,
            bool forceDownload = false, string titleLocId = "UI.DLCAskTitle")
        {
            this.forceDownload = forceDownload;
            this.completion = completion;
            this.titleLocId = titleLocId;

            Init(installations);

            IsKeepingBelowVisible = forceDownload;
        }

        /// <summary>
        /// fontDownload is set after Init has run, which is fine because it is read only later, in
        /// ShowState, to pick the font-specific description.
        /// </summary>
        public DownloadContent(IEnumerable<Installation> installations, TaskCompletionSource<bool> completion, bool forceDownload,
            bool fontDownload) 
            : this(installations, completion, forceDownload)
        {
            this.fontDownload = fontDownload;
        }

        /// <summary>
        /// Replaces the list and both maps rather than adding to them, so a second call from
        /// BtnAll_TouchTap discards earlier progress and results. The dictionary capacities and
        /// totalSizeInBytes come from the active installations, not from the argument.
        /// </summary>
        private void Init(IEnumerable<Installation> installations)
        {
            this.installations = new List<Installation>();
            sizeInBytes = 0;

            progresses = new Dictionary<AssetSet, ulong>(Game.DlcManager.Instance.ActiveInstallations.Count());
            results = new Dictionary<AssetSet, InstallationResult>(Game.DlcManager.Instance.ActiveInstallations.Count());
            totalSizeInBytes = Game.DlcManager.Instance.ActiveInstallations.Aggregate((ulong) 0,
                (sum, i) => sum + i.GetAssets().SizeInBytes);

            foreach (var installation in installations)
            {
                AddToInstallations(installation);
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            FlashTools.ResizeBg(bgCover);

            Anchor(HorizontalAnchor.RIGHT, 0);
            
            Topbar.Instance.Hide(true);

            FlashTools.LoadPhoto("Menus/images/MikeOnDLCScreen.png", panel.render);
            textTitle.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            textTitle.AntiSpillType = panel.textDesc.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.FIT_HEIGHT_LINE_SPACING;

            btnClose.TouchTap += BtnClose_TouchTap;

            // Runs the layout once by hand so the panel is centred before the first state is
            // shown.
            OnResize(null, null);

            // The initial state is shown before the event handlers below are attached.
            UpdateState();

            foreach (var installation in installations)
            {
                installation.OnProgress += OnProgress;
                installation.OnFinished += OnFinished;
            }
            
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(
                (UiAction) TrackingEventUserActionUi.RemindWhenWifi);
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            FlashTools.VerticalCenterDisplayObject(panel, textTitle, btnClose);
        }

        /// <summary>
        /// Mirrors the subscriptions made in OnAddedToStage, plus whatever button handlers the
        /// current frame has bound.
        /// </summary>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            foreach (var installation in installations)
            {
                installation.OnProgress -= OnProgress;
                installation.OnFinished -= OnFinished;
            }

            RemoveListeners();
            btnClose.TouchTap -= BtnClose_TouchTap;
        }

        /// <summary>
        /// The forced flow takes precedence over everything else. If every kept installation is
        /// already active and not paused, the ask step is skipped. Because All is true on an empty
        /// sequence, an empty list also lands on Progress.
        /// </summary>
        private void UpdateState()
        {
            if (forceDownload)
            {
                ShowState(DownloadContentScreenStates.AskForceDownload);
            }
            else if (installations.All(i => i.IsActive && !i.IsPaused))
            {
                ShowState(DownloadContentScreenStates.Progress);
            }
            else if (installations.Count() == 1)
            {
                ShowState(DownloadContentScreenStates.AskDownloadSingle);
            }
            else
            {
                ShowState(DownloadContentScreenStates.AskDownloadSingleOrAll);
            }
        }

        /// <summary>
        /// Pops the menu before completing. TrySetResult makes later calls harmless once the task
        /// is set. For example, results {A: Success, B: Failed} yield false, and an empty map
        /// yields true.
        /// </summary>
        private void Close()
        {
            Root.Instance.MenuStack.Pop();
            completion?.TrySetResult(results.All(kv => kv.Value == InstallationResult.Success));
        }

        /// <summary>
        /// Cancelled installations stay InProgress in results, so the completion reports false
        /// unless the map is empty.
        /// </summary>
        private void BtnCancel_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            foreach (var installation in installations)
            {
                DlcManager.Instance.CancelInstallation(installation);
            }

            Close();
        }

        private void BtnClose_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Switches to the progress frame first, so UpdateProgress finds that frame's text, bar and
        /// dots. The installations are then forced through NoInternetHandler without awaiting, and
        /// both a DlcException and the handler's second callback lead to ShowError.
        /// </summary>
        private void BtnYes_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(
                (UiAction) TrackingEventUserActionUi.RemindYes);
            ShowState(forceDownload ? DownloadContentScreenStates.ForceProgress : DownloadContentScreenStates.Progress);
            // Starts at 0 of sizeInBytes. For 5,000,000 bytes this shows "0 / 4.77 MB". If
            // sizeInBytes is 0, the unpacking text and dots are shown instead.
            UpdateProgress(sizeInBytes, 0);
            var cts = new CancellationTokenSource();
            MoreAsync.FireAndForgetTask(NoInternetHandler.HandleNoInternet(() =>
            {
                try
                {
                    foreach (var installation in installations)
                    {
                        DlcManager.Instance.ForceInstallation(installation);
                    }
                }
                catch (DlcManager.DlcException)
                {
                    ShowError();
                }
                
            }, 
            () =>
            {
                ShowError();
            }, 
            null, cts.Token));
        }

        /// <summary>
        /// Handlers are detached from the old installations before Init rebuilds the list.
        /// Otherwise installations present in both lists would end up with the handlers attached
        /// twice.
        /// </summary>
        private void BtnAll_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            foreach (var installation in installations)
            {
                installation.OnProgress -= OnProgress;
                installation.OnFinished -= OnFinished;
            }

            Init(Game.DlcManager.Instance.ActiveInstallations);

            foreach (var installation in installations)
            {
                installation.OnProgress += OnProgress;
                installation.OnFinished += OnFinished;
            }
            
            // Continues exactly like the single-download path, now with every active installation
            // that is not mounted.
            BtnYes_TouchTap(sender, touchEvent);
        }

        public enum DownloadContentScreenStates
        {
            AskDownloadSingle,
            AskDownloadSingleOrAll,
            Progress,
            ProgressOrDownloadAll,
            AskForceDownload,
            ForceProgress
        }

        /// <summary>
        /// Handlers are detached before GotoAndStop and re-attached afterwards. That way a button
        /// is never bound twice across repeated ShowState calls, and the null checks allow frames
        /// that lack some buttons.
        /// </summary>
        private void ShowState(DownloadContentScreenStates state)
        {
            RemoveListeners();

            switch (state)
            {
                case DownloadContentScreenStates.AskDownloadSingle:
                    panel.GotoAndStop("AskDownloadSingle");

                    btnClose.Visible = true;
                    textTitle.HtmlText =
                        FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId) titleLocId));
                    // The font flow reuses the single-ask frame with its own description text.
                    if (fontDownload)
                    {
                        panel.textDesc.HtmlText =
                            Root.Instance.Localization.FormatString((LocId)"UI.FontDLCDownloadDesc",
                            FormatSize(sizeInBytes));
                    }
                    else
                    {
                        panel.textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.DLCAskDownloadSingleDesc",
                            FormatSize(sizeInBytes));
                    }
                    break;

                case DownloadContentScreenStates.AskDownloadSingleOrAll:
                    panel.GotoAndStop("AskDownloadSingleOrAll");

                    btnClose.Visible = true;
                    textTitle.HtmlText =
                        FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId) titleLocId));
                    panel.textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.DLCAskDownloadSingleOrAllDesc",
                        FormatSize(sizeInBytes));
                    break;

                case DownloadContentScreenStates.Progress:
                    panel.GotoAndStop("Progress");

                    btnClose.Visible = true;
                    textTitle.HtmlText =
                        FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId) "UI.DLCProgressTitle"));
                    // Progress text is cleared here and filled by the next UpdateProgress call.
                    panel.textProgress.HtmlText = string.Empty;
                    break;

                case DownloadContentScreenStates.ProgressOrDownloadAll:
                    panel.GotoAndStop("ProgressOrDownloadAll");

                    btnClose.Visible = true;
                    textTitle.HtmlText =
                        FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId) "UI.DLCProgressTitle"));
                    panel.textProgress.HtmlText = string.Empty;
                    break;

                case DownloadContentScreenStates.AskForceDownload:
                    panel.GotoAndStop("AskForceDownload");

                    // The forced states hide the close button, so the player can only confirm or
                    // use whatever buttons the frame provides.
                    btnClose.Visible = false;
                    textTitle.HtmlText =
                        FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId) "UI.DownloadUnlockedContentTitle"));
                    panel.textDesc.HtmlText =
                        Root.Instance.Localization.FormatString((LocId) "UI.DownloadUnlockedContentTitleDesc",
                            FormatSize(sizeInBytes));
                    break;

                case DownloadContentScreenStates.ForceProgress:
                    panel.GotoAndStop("ForceProgress");

                    btnClose.Visible = false;
                    textTitle.HtmlText =
                        FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId) "UI.DLCProgressTitle"));
                    panel.textProgress.HtmlText = string.Empty;
                    break;
            }

            FlashTools.VerticalCenterDisplayObject(panel, textTitle, btnClose);

            AddListenersAndLocalize();
        }

        /// <summary>
        /// Each button or text is configured only if the current frame has it. The helper text
        /// quotes totalSizeInBytes rather than the size of the kept installations.
        /// </summary>
        private void AddListenersAndLocalize()
        {
            if (panel.btnYes != null)
            {
                panel.btnYes.LabelID = "UI.Download";
                panel.btnYes.TouchTap += BtnYes_TouchTap;
            }

            if (panel.btnCancel != null)
            {
                panel.btnCancel.LabelID = "UI.Cancel";
                panel.btnCancel.TouchTap += BtnCancel_TouchTap;
            }

            if (panel.textDownloadAll != null)
            {
                panel.textDownloadAll.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER;
                panel.textDownloadAll.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.FIT_HEIGHT_LINE_SPACING;
                panel.textDownloadAll.HtmlText = Root.Instance.Localization.FormatString((LocId) "UI.DownloadContentDownloadAllHelper",
                    FormatSize(totalSizeInBytes));
            }

            if (panel.btnDownloadAll != null)
            {
                panel.btnDownloadAll.LabelID = "UI.DownloadAll";
                panel.btnDownloadAll.TouchTap += BtnAll_TouchTap;
            }
        }

        private void RemoveListeners()
        {
            if (panel.btnYes != null)
            {
                panel.btnYes.TouchTap -= BtnYes_TouchTap;
            }

            if (panel.btnCancel != null)
            {
                panel.btnCancel.TouchTap -= BtnCancel_TouchTap;
            }
            
            if (panel.btnDownloadAll != null)
            {
                panel.btnDownloadAll.TouchTap -= BtnAll_TouchTap;
            }
        }

        /// <summary>
        /// Skips the installation when the name of its asset set's first entry is reported as
        /// mounted. That name is null for an empty set, and it is passed through as is. A second
        /// installation with an equal asset set makes Dictionary.Add throw.
        /// </summary>
        private void AddToInstallations(Installation installation)
        {
            var assetSet = installation.GetAssets();
            var file = assetSet.FirstOrDefault()?.Name;

            if (DlcManager.Instance.IsDlcMounted(file))
            {
                return;
            }

            sizeInBytes += assetSet.SizeInBytes;
            progresses.Add(assetSet, 0);
            results.Add(assetSet, InstallationResult.InProgress);
            this.installations.Add(installation);
        }

        /// <summary>
        /// Returns the power of 1024 used as the unit, computed as the floor of log base 1024. For
        /// example, 5,000,000 bytes gives about 2.22, so 2 (MB). Zero is handled first because
        /// Log(0) is negative infinity.
        /// </summary>
        private int GetMetric(ulong byteCount)
        {
            if (byteCount == 0)
            {
                return 0;
            }

            return Convert.ToInt32(Math.Floor(Math.Log(byteCount, 1024)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Divides by 1024^metric and rounds to two decimals, using the current culture's decimal
        /// separator. For example, 5,000,000 / 1,048,576 = 4.768…, which becomes 4.77.
        /// </summary>
        private string FormatSize(ulong byteCount, int metric)
        {
            return Math.Round((double) byteCount / Math.Pow(1024, metric), 2).ToString();
        }

        private string GetMetricString(int metric)
        {
            // Index 6 (EB) is the largest metric a ulong can reach, since ulong.MaxValue is about
            // 1024^6.4. Any other out-of-range value gives no unit.
            var metricArray = new string[] {"B", "KB", "MB", "GB", "TB", "PB", "EB"};
            if (metric < 0 || metric >= metricArray.Length)
            {
                return string.Empty;
            }

            // Units are localized through keys such as "UI.metric_MB", with a leading space added
            // before the unit text.
            return " " + Root.Instance.Localization.FormatString((LocId)("UI.metric_" + metricArray[metric]));
        }

        /// <summary>
        /// Chooses the unit from the value itself, so 5,000,000 bytes gives "4.77" plus the
        /// localized MB unit.
        /// </summary>
        private string FormatSize(ulong byteCount)
        {
            var metric = GetMetric(byteCount);
            return FormatSize(byteCount, metric) + GetMetricString(metric);
        }

        /// <summary>
        /// Stores the latest downloaded byte count for the event's asset set. In the non-forced
        /// flow, a frame without a progress bar, such as an ask frame, is replaced by the Progress
        /// frame as soon as progress arrives.
        /// </summary>
        private void OnProgress(object sender, Installation.ProgressEventData e)
        {
            progresses[e.Context] = e.Progress.DownloadProgress.CurrentValue;
            if (panel.progressBar == null && !forceDownload)
            {
                ShowState(DownloadContentScreenStates.Progress);
            }

            if (panel.progressBar != null)
            {
                // Values are summed as long and cast back to ulong to get the total downloaded
                // across all sets.
                UpdateProgress(sizeInBytes, (ulong) progresses.Values.Sum(v => (long)v));
            }
        }

        /// <summary>
        /// Both numbers are formatted in the target's unit so the fraction reads consistently. For
        /// example, target 5,000,000 with current 2,500,000 uses metric 2 and shows "2.38 / 4.77
        /// MB" with the bar at 0.5. A zero target, or current equal to target, shows unpacking text
        /// and dots instead.
        /// </summary>
        private void UpdateProgress(ulong targetBytes, ulong currentBytes)
        {
            var metric = GetMetric(targetBytes);
            var metricString = GetMetricString(metric);

            if (targetBytes > 0 && targetBytes != currentBytes)
            {
                if (panel.textProgress != null)
                {
                    panel.textProgress.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.Fraction",
                        FormatSize(currentBytes, metric), FormatSize(targetBytes, metric) + metricString);
                }

                if (panel.progressBar != null)
                {
                    panel.progressBar.Visible = true;
                    panel.progressBar.Value = (float) currentBytes / targetBytes;
                }

                if (panel.dots != null)
                {
                    panel.dots.Visible = false;
                }
            }
            else
            {
                if (panel.textProgress != null)
                {
                    panel.textProgress.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.DLCUnpacking");
                }

                if (panel.progressBar != null)
                {
                    panel.progressBar.Visible = false;
                }

                if (panel.dots != null)
                {
                    panel.dots.Visible = true;
                }
            }
        }

        private enum InstallationResult
        {
            InProgress,
            Success,
            Canceled,
            Failed,
            Unknown
        }

        /// <summary>
        /// The flags are checked in the order succeeded, failed, cancelled, and none of them set
        /// gives Unknown. When the last InProgress result is replaced, the screen closes, which
        /// also sets the completion. A retry popup with no context follows if any result is not
        /// Success.
        /// </summary>
        private void OnFinished(object sender, Installation.FinishedEventData e)
        {
            var result = e.IsSucceeded ? InstallationResult.Success :
                e.IsFailed ? InstallationResult.Failed :
                e.IsCancelled ? InstallationResult.Canceled : InstallationResult.Unknown;
            results[e.Context] = result;

            if (results.All(kv => kv.Value != InstallationResult.InProgress))
            {
                Close();
                if (results.Any(kv => kv.Value != InstallationResult.Success))
                {
                    Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(
                        null, 
                        Root.Instance.Localization.FormatString((LocId) "UI.DLCError"),
                        true,
                        "UI.Retry");
                }
            }
        }

        /// <summary>
        /// Closes first, so the completion receives its result before the popup, which is given the
        /// completion as its context, and before RetryToc is requested from DlcManager.
        /// </summary>
        private void ShowError()
        {
            Close();
            Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(
                completion, 
                Root.Instance.Localization.FormatString((LocId) "UI.DLCError"),
                true,
                "UI.Retry");
            DlcManager.Instance.RetryToc();
        }
    }
}
