/*
 * Shows the list of installed downloadable content with an overall download progress bar and a
 * download-all button. When added to the stage it lays out its parts against the viewport and
 * fills a vertical scrolling list with one row per installed item. If a download is available, it
 * also starts a one-second timer that refreshes the progress and the list. Tapping download-all
 * hides the button and runs the installs through the no-internet handler, using a token that
 * removal from the stage cancels. The fast-access members read and write fields by numeric token.
 */
#pragma warning disable 1591, 618, 108, 109
using Game;
using Game.Tracking;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using System.Threading;
using System;
using System.Collections.Generic;
using Timer = Ixtarex.Engine.UI.Flash.Display.Timer;

namespace UserInterface.Screens
{
    public class DownloadContentList : UIMenu, IFastAccess
    {
        public TemplateBg bg;

        public Textfield textTitle;

        public MovieClip topMask;

        public MovieClip bottomMask;

        public MovieClip scrollArea;

        public UIButton btnClose;

        public UIProgressBar progressBar;

        public Textfield textProgress;

        public UIScrollingList itemList;

        public UIButton btnDownloadAll;

        /// <summary>
        /// Created only when a download is available at show time, so it can stay null, which is
        /// why removal checks it first.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Remade on every add to the stage because removal cancels it, and a cancelled source
        /// cannot be reset; its token is handed to the no-internet handler.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Static and filled lazily, so all instances share one name-to-token table.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public override Ixtarex.Engine.UI.Flash.Display.InteractiveObject BackKeyHandler
        {
            get => btnClose;
        }

        protected override void OnAddedToStage(object sender, global::System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // Must exist before the download-all button can be tapped, since TryToInstallAllDlcs
            // reads its token.
            cancellationTokenSource = new CancellationTokenSource();

            Anchor(HorizontalAnchor.CENTER, 0f);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            btnClose.TouchTap += BtnClose_TouchTap;
            topMask.Width = bottomMask.Width = Root.Instance.LocalViewport.Width;
            btnDownloadAll.Anchor(VerticalAnchor.BOTTOM, 228f);
            bottomMask.Y = Root.Instance.LocalViewport.Height;
            // Runs after the button is anchored at the bottom, so the scroll area ends 16 units
            // above the button's top; with the button top at 1500 and scrollArea.Y at 300, the
            // height becomes 1184.
            scrollArea.Height = btnDownloadAll.GetBounds(this).Top - 16f - scrollArea.Y;
            textTitle.AntiSpillType = AntiSpillType.TRIM;
            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.DLCListTitle", new object[0]);
            btnDownloadAll.LabelID = "UI.DownloadAll";
            btnDownloadAll.TouchTap += BtnDownloadAll_TouchTap;

            // With no download available, no timer runs and the progress shown below is set once
            // and never refreshed.
            if (Game.DlcManager.Instance.IsDownloadAvaiable)
            {
                timer = new Timer(1000L);
                timer.Tick += DownloadContentList_Tick;
                timer.Start();
            }
            UpdateBtnDownloadAllVisibility();
            float globalDownloadProgress = Game.DlcManager.Instance.GetGlobalDownloadProgress();
            progressBar.SetInitValue(globalDownloadProgress);
            // Progress is a 0–1 fraction scaled to a percentage before GameMath.RoundInt, so 0.457
            // becomes 45.7 before rounding.
            textProgress.HtmlText = Root.Instance.Localization.FormatString((LocId)"common.Percentage", new object[1] { GameMath.RoundInt(globalDownloadProgress * 100f) });
            // The list is placed at the scroll area's origin and clipped to the scroll area's
            // bounds in this screen's space.
            itemList = FlashTools.CreateVerticalScrollingList(scrollArea);
            itemList.X = scrollArea.X;
            itemList.Y = scrollArea.Y;
            Rectangle bounds = GetBounds(scrollArea);
            itemList.OuterBounds = bounds;
            // Rows are built on demand through CreateItem, one per index up to ItemCount.
            itemList.CreateItemFunction = CreateItem;
            itemList.ItemCount = Game.DlcManager.Instance.GetInstalledDlcs().Count;
            // Inserting at the close button's index pushes the button above the list, so the list
            // never covers it.
            AddChildAt(itemList, GetChildIndex(btnClose));
        }

        /// <summary>
        /// Runs once a second while the timer is subscribed and repeats the progress update from
        /// OnAddedToStage.
        /// </summary>
        private void DownloadContentList_Tick(object sender, EventArgs e)
        {
            float globalDownloadProgress = Game.DlcManager.Instance.GetGlobalDownloadProgress();
            progressBar.SetInitValue(globalDownloadProgress);
            textProgress.HtmlText = Root.Instance.Localization.FormatString((LocId)"common.Percentage", new object[1] { GameMath.RoundInt(globalDownloadProgress * 100f) });
            // The list is rebuilt only when the installed count changes, and it then scrolls to
            // the last row so the newest entry comes into view.
            if (itemList.ItemCount != Game.DlcManager.Instance.GetInstalledDlcs().Count)
            {
                itemList.ItemCount = Game.DlcManager.Instance.GetInstalledDlcs().Count;
                itemList.ScrollTo(itemList.ItemCount - 1, float.NaN);
            }
            // Exact equality, so the button is hidden only once the global progress reaches
            // exactly 1.
            if (globalDownloadProgress == 1f)
            {
                btnDownloadAll.Visible = false;
            }
        }

        private void BtnDownloadAll_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.OPTIONS_DLC_MENU_DOWNLOAD_ALL_DLC_TAPPED);
            // Hidden at once so it cannot be tapped again while the install request is pending.
            btnDownloadAll.Visible = false;
            TryToInstallAllDlcs();
        }

        /// <summary>
        /// Awaits the no-internet handler with InstallAllDlcs as the action and the visibility
        /// update as its second callback, and passes the screen's token so that closing the screen
        /// cancels the wait.
        /// </summary>
        private async void TryToInstallAllDlcs()
        {
            await NoInternetHandler.HandleNoInternet(InstallAllDlcs, UpdateBtnDownloadAllVisibility, null, cancellationTokenSource.Token);
        }

        private void InstallAllDlcs()
        {
            // Forces every installation in the active list; an empty list does nothing.
            List<Manhattan.Installation> list = Game.DlcManager.Instance.ActiveInstallations;
            list.ForEach((Manhattan.Installation installation) => Game.DlcManager.Instance.ForceInstallation(installation));
        }

        /// <summary>
        /// Keeps the button shown only while a download is available, which is how it can reappear
        /// after the handler calls back.
        /// </summary>
        private void UpdateBtnDownloadAllVisibility() => btnDownloadAll.Visible = Game.DlcManager.Instance.IsDownloadAvaiable;


        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is switched off before the pop and switched back on by StartHideAnimation
            // right after it.
            FlashTools.DisableUiInput(true, null);
            StartHideAnimation();
        }

        private void StartHideAnimation()
        {
            // Pops this menu at once and runs no tween, then re-enables the input that
            // BtnClose_TouchTap disabled.
            Root.Instance.MenuStack.Pop();
            FlashTools.DisableUiInput(false, null);
        }

        private DisplayObject CreateItem(int itemIndex, object[] args)
        {
            // The index is used directly on the installed list, so it must stay below the
            // ItemCount set from that list's count.
            Manhattan.Asset asset = Game.DlcManager.Instance.GetInstalledDlcs()[itemIndex];
            string dlcName = Root.Instance.Localization.FormatString((LocId)("UI.DLCName_" + asset.Name));
            // Only the text after the last underscore is kept, so a file name "pack_extra_2" gives
            // the suffix "2", and a name without an underscore is used whole.
            string[] fileNameParts = asset.FileName.Split(new char[1] { '_' });
            string fileNameSuffix = fileNameParts[fileNameParts.Length - 1];
            string label = dlcName + " " + fileNameSuffix;
            return CreateTextfield(label, itemIndex.ToString());
        }

        /// <summary>
        /// Each row is named "line_" plus its index, for example "line_3", and is as wide as the
        /// scroll area.
        /// </summary>
        private Textfield CreateTextfield(string text, string id)
        {
            Textfield textfield = new Textfield();
            textfield.Name = "line_" + id;
            textfield.TextColor32 = Ixtarex.Engine.Color32.White;
            textfield.FontSize = 56;
            textfield.Width = scrollArea.Width;
            textfield.Align = TextFormatAlign.CENTER;
            textfield.VAlign = TextFormatVAlign.MIDDLE;
            textfield.HtmlText = text;
            // Set after the text is assigned so the row's height fits the laid-out text.
            textfield.Height = textfield.TextHeight;
            return textfield;
        }

        protected override void OnRemovedFromStage(object sender, global::System.EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // Cancelling ends any pending no-internet wait started from this screen.
            cancellationTokenSource.Cancel();
            if (timer != null)
            {
                // Only the handler is detached, so ticks that arrive after removal no longer touch
                // this screen.
                timer.Tick -= DownloadContentList_Tick;
            }
        }

        // Fast access helpers

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to an ancestor class, so the call goes to
            // the base with the level reduced by one.
            if (level != 0) { base.SFV(token, level - 1, value); return; }
            switch (token)
            {
                // BackKeyHandler is read-only, so a write to its token is ignored.
                case 13 /*BackKeyHandler*/: break;
                case 1 /*bg*/: bg = (TemplateBg)value; break;
                case 2 /*textTitle*/: textTitle = (Textfield)value; break;
                case 3 /*topMask*/: topMask = (MovieClip)value; break;
                case 4 /*bottomMask*/: bottomMask = (MovieClip)value; break;
                case 5 /*scrollArea*/: scrollArea = (MovieClip)value; break;
                case 6 /*btnClose*/: btnClose = (UIButton)value; break;
                case 7 /*progressBar*/: progressBar = (UIProgressBar)value; break;
                case 8 /*textProgress*/: textProgress = (Textfield)value; break;
                case 9 /*itemList*/: itemList = (UIScrollingList)value; break;
                case 10 /*btnDownloadAll*/: btnDownloadAll = (UIButton)value; break;
                case 11 /*timer*/: timer = (Timer)value; break;
                case 12 /*cancellationTokenSource*/: cancellationTokenSource = (CancellationTokenSource)value; break;
                // Any token not listed here at level 0 throws.
                default: throw new FastAccessException(token);
            }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GFV(token, level - 1);
            switch (token)
            {
                case 1 /*bg*/: return bg;
                case 2 /*textTitle*/: return textTitle;
                case 3 /*topMask*/: return topMask;
                case 4 /*bottomMask*/: return bottomMask;
                case 5 /*scrollArea*/: return scrollArea;
                case 6 /*btnClose*/: return btnClose;
                case 7 /*progressBar*/: return progressBar;
                case 8 /*textProgress*/: return textProgress;
                case 9 /*itemList*/: return itemList;
                case 10 /*btnDownloadAll*/: return btnDownloadAll;
                case 11 /*timer*/: return timer;
                case 12 /*cancellationTokenSource*/: return cancellationTokenSource;
                case 13 /*BackKeyHandler*/: return BackKeyHandler;
                default: throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Synchronized, so on a static method it locks on the type and the lazy map is built only
        /// once across threads.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int GetTokenIndex(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap is null) __FastAccessMap = new Dictionary<FastTokenKey, int>
            {
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "bg")] = 1 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "textTitle")] = 2 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "topMask")] = 3 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "bottomMask")] = 4 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "scrollArea")] = 5 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "btnClose")] = 6 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "progressBar")] = 7 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "textProgress")] = 8 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "itemList")] = 9 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "btnDownloadAll")] = 10 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "timer")] = 11 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "cancellationTokenSource")] = 12 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.DownloadContentList", "BackKeyHandler")] = 13
            };
            // A match puts the level in bits 24 and up, so btnClose gives 6 at level 0 and 6 | (1
            // << 24) at level 1. A miss asks UIMenu with the level raised by one.
            return __FastAccessMap.TryGetValue(fastTokenKey, out var value) ? (value | (level << 24)) : UIMenu.GetTokenIndex(fastTokenKey, level + 1);
        }
    }
}
