/*
 * Shows a full-screen popup with a title, a description, Yes and Close buttons, and Minnie and
 * Mickey figures that wave at random times. The constructor stores the texts and places the Yes
 * button. Adding the screen to the stage fills in its controls, loads the characters, schedules
 * the waves and plays the show animation. Input stays locked from then until that animation ends.
 * Either button records a tracking event and updates the notification controller, then calls
 * Close. Close saves player data, plays the hide animation and pops the screen from the menu
 * stack.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game;
using Game.Characters.Animators;
using Game.Components;
using Game.Components.Notifications;
using Game.DataTables;
using Game.Online;
using Game.SaveData;
using Game.Tracking;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using MovieClip = Ixtarex.Engine.UI.Flash.Display.MovieClip;
using Random = Game.Random;


namespace UserInterface.Screens {
    public class Notifications : UIMenu, IFastAccess {
        public new TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public UIButton btnYes;
        public UIButton btnClose;

        public MovieClip renderLeft;
        public MovieClip renderRight;

        private GameObject mickeyObject;
        private GameObject minnieObject;

        /// <summary>
        /// Grouped in OnAddedToStage and reused by Close, so the hide animation moves the same
        /// groups the show animation did.
        /// </summary>
        private DisplayObject[] topObjects;
        private DisplayObject[] bottomObjects;
        private DisplayObject[] buttonObjects;
        private GameObject[] fadeObjects;

        private readonly string title;
        private readonly string description;
        private readonly string yesLabelId;


        /// <summary>
        /// NotificationTrigger builds this with localized strings; the Yes label id is fixed.
        /// </summary>
        internal Notifications(string title, string description) {
            this.title = title;
            this.description = description;
            yesLabelId = "UI.Yes";
            IsKeepingBelowVisible = true;

            AlignNotificationScreen();
        }


        private void AlignNotificationScreen() {
            // Places the Yes button a fixed 228 above the viewport bottom, adjusted by the
            // button's own bounds and the bottom notch. Example: with height 1920, bounds top 0
            // and notch 40, Y comes out at 1652.
            btnYes.Y = Root.Instance.LocalViewport.Height - 228.0f + btnYes.GetBounds(btnYes).Top - Root.bottomNotchSize;
            textDesc.VAlign = TextFormatVAlign.Middle;
            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.Resize;
        }


        protected override void OnAddedToStage(object sender, EventArgs e) {
            // Input is locked under this menu's Name; the callback passed to StartShowAnimation
            // unlocks it with the same Name.
            FlashTools.DisableUiInput(true, Name);

            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            Anchor(HorizontalAnchor.Centered, 0.0f);

            btnYes.LabelID = yesLabelId;
            textTitle.HtmlText = title;
            textDesc.HtmlText = description;

            btnYes.TouchTap += BtnYes_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;

            FlashTools.VerticalCenterDisplayObject(textDesc, renderLeft, btnYes);

            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            // Characters are looked up by fixed ids: Minnie goes in the left render clip, Mickey
            // in the right.
            CharacterData characterData = characterDataTable.Characters["C_Minnie"];
            minnieObject = FlashTools.LoadCharacter(renderLeft, characterData);
            characterData = characterDataTable.Characters["C_Mickey"];
            mickeyObject = FlashTools.LoadCharacter(renderRight, characterData);

            // The two delay ranges do not overlap (500–2000 and 2500–4000), so Minnie's first wave
            // always comes before Mickey's.
            Tween.DelayedCall(Random.Range(500.0f, 2000.0f), WaveMinnie);
            Tween.DelayedCall(Random.Range(2500.0f, 4000.0f), WaveMickey);

            topObjects = new DisplayObject[] { textTitle, renderLeft, renderRight };
            bottomObjects = new DisplayObject[] { textDesc };
            buttonObjects = new DisplayObject[] { btnYes, btnClose };
            fadeObjects = Array.Empty<GameObject>();

            FlashTools.StartShowAnimation(
                topObjects,
                bottomObjects,
                buttonObjects,
                fadeObjects,
                () => FlashTools.DisableUiInput(false, Name)
            );
        }


        /// <summary>
        /// Reschedules itself with a random delay of 2000–8000. The loop stops the first time it
        /// runs after the screen has lost its Parent.
        /// </summary>
        private void WaveMickey(object param) {
            if (Parent == null) {
                return;
            }
            mickeyObject.GetComponent<CharacterAnimationController>().PlayWave();
            Tween.DelayedCall(Random.Range(2000.0f, 8000.0f), WaveMickey);
        }


        private void WaveMinnie(object param) {
            if (Parent == null) {
                return;
            }
            minnieObject.GetComponent<CharacterAnimationController>().PlayWave();
            Tween.DelayedCall(Random.Range(2000.0f, 8000.0f), WaveMinnie);
        }


        private void BtnYes_TouchTap(object sender, TouchEventArgs touchEvent) {
            GameTrackingComponent.UiAction action = GameTrackingComponent.UiAction.AcceptPopup;
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(action);
            Root.GetGlobalComponent<NotificationController>().RegisterNotification();

            // Setting this flag makes KCanShowNotification false, so NotificationTrigger stops
            // offering the popup.
            Root.GetGlobalComponent<PlayerSave>().SaveData.NotificationPopupAccepted = true;
            // Sends the notification-settings message with value 1 after the local flag is set.
            TypedNetworkMessage<long>.Send(ENetworkMessageType.SERVER_CS_NOTIFICATION_SETTINGS, 1L);

            Close();
        }


        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent) {
            GameTrackingComponent.UiAction action = GameTrackingComponent.UiAction.DeclinePopup;
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(action);
            // Declining leaves NotificationPopupAccepted unset, so triggers can show the popup
            // again within their limits and the fatigue period.
            Root.GetGlobalComponent<NotificationController>().DisableAllNotifications();
            Close();
        }


        public void Close() {
            FlashTools.DisableUiInput(true, Name);
            // Player saves are written before the hide animation starts. This keeps the accepted
            // flag and trigger counters stored even though the screen is popped only later, in the
            // animation callback.
            Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();

            FlashTools.StartHideAnimation(
                topObjects,
                bottomObjects,
                buttonObjects,
                fadeObjects,
                () => Root.Instance.MenuStack.Pop()
            );
        }


        /// <summary>
        /// The back key is routed to the Close button, so it takes the decline path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
