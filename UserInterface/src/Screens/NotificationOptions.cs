/*
 * A screen that lists each notification group with a checkbox and writes every toggle straight to
 * the global NotificationController. On reaching the stage it lays itself out, loads a decoration
 * template and two posed characters, and collects the distinct groups. It then builds a vertical
 * scrolling list with one line per group and plays a show animation that unblocks input when done.
 * The close button plays the matching hide animation and removes the screen from the menu stack.
 * Leaving the stage disposes the scrolling list, which is rebuilt the next time the screen is
 * added.
 */
using Game.Characters;
using Game.Characters.Animators;
using Game.Components.Notifications;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class NotificationOptions : UIMenu
    {
        public UITextField header;
        public TemplateBg bg;
        public MovieClip panel;

        public MovieClip render;
        public MovieClip renderLeft;
        public MovieClip renderRight;
        public MovieClip scrollArea;

        public UIButton btnClose;

        /// <summary>
        /// The four animation groups are filled in OnAddedToStage and reused by the hide animation
        /// in BtnClose_TouchTap, so the same objects animate in and out.
        /// </summary>
        private DisplayObject[] topObjects;
        private List<DisplayObject> bottomObjects;
        private DisplayObject[] buttonObjects;
        private List<object> fadeObjects;

        /// <summary>
        /// The list item index maps directly into this array.
        /// </summary>
        private NotificationGroup[] categories;

        private UIScrollingList scrollingList;

        private NotificationController notificationController;

        public NotificationOptions()
        {
            notificationController = Root.GetGlobalComponent<NotificationController>();
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            FlashTools.DisableUiInput();

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.HCENTER);
            // Runs the resize layout right away so the background height and vertical centering
            // match the current viewport before the show animation.
            OnResize(null, null);

            topObjects = new DisplayObject[] { render, renderLeft, renderRight };
            bottomObjects = new List<DisplayObject>() { header, panel };
            buttonObjects = new DisplayObject[] { btnClose };
            fadeObjects = new List<object>() { bg.gameObject };

            FlashTools.LoadTemplate(render, "Templates/AgeGateDecoration.tx", 29.0f);

            string[] characters = new string[]
                {
                    "C_Mickey",
                    "C_Minnie"
                };

            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            // Index 0 loads into renderLeft and every later index into renderRight. With these two
            // names, the first character goes on the left and the second on the right.
            for (int i = 0; i < characters.Length; ++i)
            {
                CharacterData characterData = characterDataTable.Characters[characters[i]];
                var character = FlashTools.LoadCharacter(i == 0 ? renderLeft : renderRight, characterData, false, null);
                character.GetComponent<CharacterAnimationController>().ForceAnimation("pose_agegate");
            }

            header.LabelID = "UI.NotificationOptionsTitle";

            // Each group appears once no matter how many notification entries share it. For
            // example, entries with groups A, A and B give two lines.
            categories = notificationController.NotificationData
                .Select(data => data.NotificationGroup)
                .Distinct()
                .ToArray();

            scrollingList = FlashTools.CreateVerticalScrollingList(scrollArea);
            scrollingList.X = scrollArea.X;
            scrollingList.Y = scrollArea.Y;
            scrollingList.CreateItemFunction = CreateNotificationOptionLine;
            scrollingList.ItemCount = categories.Length;

            AddChild(scrollingList);
            // The list is added to the bottom group after it is created, so it animates together
            // with the header and panel.
            bottomObjects.Add(scrollingList);

            btnClose.TouchTap += BtnClose_TouchTap;

            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                FlashTools.DisableUiInput(false, Name);
            });
        }

        private DisplayObject CreateNotificationOptionLine(int itemIndex, object[] args)
        {
            var movieClip = new NotificationOptionsLine(categories[itemIndex]);
            // The checkbox starts from the controller's stored state. The change handler is
            // attached only after that initial value is set.
            movieClip.checkbox.Checked = notificationController.IsNotificationGroupEnabled(movieClip.group);
            movieClip.CheckedChanged += CheckboxNotifications_CheckedChanged;
            return movieClip;
        }

        private void CheckboxNotifications_CheckedChanged(object sender, EventArgs e)
        {
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
            // The sender is the line whose checkbox changed. Its group and its new checked state
            // are written to the controller.
            NotificationOptionsLine clickedLine = sender as NotificationOptionsLine;
            notificationController.SetNotificationGroupAbility(clickedLine.group, clickedLine.checkbox.Checked);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            using (FlashTools.BlockInput(this))
            {
                FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
                {
                    // This screen is removed by reference rather than by popping the top of the
                    // stack.
                    Root.Instance.MenuStack.Remove(this);
                });
            }
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            bg.Height = Root.Instance.LocalViewport.Height;
            bg.Y = Root.Instance.LocalViewport.Height / 2;

            // Example: with a viewport height of 1080 and panel.Y of 100, the offset passed is 540
            // + 200 - 100 = 640.
            FlashTools.VerticalCenterScreen(this, Root.Instance.LocalViewport.Height / 2 + 200 - panel.Y);

            Anchor(HorizontalAnchor.HCENTER);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // The list created in OnAddedToStage is disposed here.
            scrollingList.Dispose();
        }

        public override InteractiveObject BackKeyHandler
        {
            get
            {
                return btnClose;
            }
        }
    }
}
