/*
 * Shows a fullscreen list of localized text lines that scrolls vertically, driven by touch drags
 * and the mouse wheel. Lines are created on demand from numbered localization keys and discarded
 * once they leave the viewport, so only lines near the view exist at once. Every scroll input goes
 * through MoveLines, which shifts the live lines, culls them, and then fills gaps below and above.
 * CurrentLines holds (id, textfield) pairs in ascending id order. reachedBottom keeps further
 * upward scrolling from starting once the last entry sits above the close button.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.Screens
{
    public class ScrollableFullscreenText : UIMenu, IFastAccess
    {
        public TemplateBg bg;
        public UIButton btnClose;

        protected string LocalizationIdPrefix = "Contact.Contact_";
        protected List<Tuple<int, Textfield>> CurrentLines;
        protected Vector2 lastTouchPos;
        protected bool reachedBottom;
        protected float speedMouseScroll = 0;
        protected Mouse mouse = GameApplication.Instance.GetSystem<InputManager>().Mouse;

        public ScrollableFullscreenText(string localizationIdPrefix)
        {
            LocalizationIdPrefix = localizationIdPrefix;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            bg.Width = Root.Instance.LocalViewport.Width;
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            btnClose.TouchTap += BtnClose_TouchTap;
            Stage.TouchBegin += Stage_TouchBegin;

            Mouse.InputReceived += MouseScroll;

            // If even entry 0 has no localized text, the screen closes itself at once. Otherwise
            // the first line is pinned under the top notch, and MoveLines(0) fills the rest of the
            // view without moving anything.
            var firstLine = CreateLine(0);

            if (firstLine == null)
            {
                Root.Instance.MenuStack.Pop();
                return;
            }

            firstLine.Item2.Y = Root.topNotchSize;
            CurrentLines = new List<Tuple<int, Textfield>> { firstLine };
            MoveLines(0);
        }

        public override InteractiveObject BackKeyHandler
        {
            get { return btnClose; }
        }

        /// <summary>
        /// The move and end handlers are hooked only for the length of one touch. Each drag
        /// measures its delta from the point where that touch began.
        /// </summary>
        protected void Stage_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchMove += Stage_TouchMove;
            Stage.TouchEnd += Stage_TouchEnd;
            lastTouchPos = touchEvent.StagePos;
        }

        protected void Stage_TouchMove(object sender, TouchEventArgs touchEvent)
        {
            // The vertical delta since the last event becomes the scroll amount. For example, a
            // finger moving from Y 300 to Y 280 gives -20, which moves the content up.
            var speed = touchEvent.StagePos.Y - lastTouchPos.Y;
            MoveLines(speed);
            lastTouchPos = touchEvent.StagePos;
        }

        protected void Stage_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchMove -= Stage_TouchMove;
            Stage.TouchEnd -= Stage_TouchEnd;
        }

        protected void MoveLines(float scrollSpeed)
        {
            // Stops at the ends. Downward scrolling is refused once entry 0 is already below the
            // notch, and upward scrolling is refused after the bottom was reached.
            if (scrollSpeed > 0 && CurrentLines[0].Item1 == 0 && CurrentLines[0].Item2.Y > Root.topNotchSize || (reachedBottom && scrollSpeed < 0)) return;

            reachedBottom = false;
            Tuple<int, Textfield> lastCreatedTextField = null;
            var lastPositionY = 0f;

            for (var i = 0; i < CurrentLines.Count; i++)
            {
                lastCreatedTextField = CurrentLines[i];
                var textfield = lastCreatedTextField.Item2;
                // The bottom edge uses the larger of text height and box height. For example, Y
                // 100 with a scroll of -30 and a text height of 50 gives Y 70 and a bottom of 120.
                textfield.Y += scrollSpeed;

                lastPositionY = textfield.Y + Math.Max(textfield.TextHeight, textfield.Height);

                if (textfield.Y > Stage.LocalViewport.Height || lastPositionY < 0)
                {
                    RemoveChild(textfield);
                    // The index is decremented so that the element shifted into slot i is still
                    // visited. lastCreatedTextField and lastPositionY still describe the last line
                    // even if it was just removed, so the fill below continues from the right id
                    // and position.
                    CurrentLines.RemoveAt(i--);
                }
            }

            // Appends the following ids, each 16 units below the previous bottom, until the
            // viewport bottom is covered.
            while (lastPositionY < Root.Instance.LocalViewport.Bottom)
            {
                var id = lastCreatedTextField.Item1 + 1;
                lastCreatedTextField = CreateLine(id);

                if (lastCreatedTextField == null)
                {
                    lastCreatedTextField = CurrentLines[CurrentLines.Count - 1];
                    // With no more entries, the bottom is marked reached only when the last line
                    // ends at least 16 units above the close button.
                    if (lastCreatedTextField.Item2.Y + Math.Max(lastCreatedTextField.Item2.TextHeight, lastCreatedTextField.Item2.Height) < btnClose.GetBounds(this).Top - 16)
                    {
                        reachedBottom = true;
                    }
                    break;
                }

                lastCreatedTextField.Item2.Y = lastPositionY + 16;
                CurrentLines.Add(lastCreatedTextField);
                lastPositionY = lastCreatedTextField.Item2.Y + Math.Max(lastCreatedTextField.Item2.TextHeight, lastCreatedTextField.Item2.Height);
            }

            // Prepends earlier ids, each 16 units above the current first line, until the top is
            // covered or id 0 is reached.
            while (CurrentLines[0].Item2.Y > 0)
            {
                var id = CurrentLines[0].Item1 - 1;
                if (id >= 0)
                {
                    lastCreatedTextField = CreateLine(id);
                    lastCreatedTextField.Item2.Y = CurrentLines[0].Item2.Y - Math.Max(lastCreatedTextField.Item2.TextHeight, lastCreatedTextField.Item2.Height) - 16;
                    CurrentLines.Insert(0, lastCreatedTextField);
                }
                else
                {
                    break;
                }
            }
        }

        protected virtual Tuple<int, Textfield> CreateLine(int id)
        {
            // Keys are the prefix plus a zero-padded four-digit id. For example, the prefix
            // "Contact.Contact_" with id 7 gives "Contact.Contact_0007". Getting the key itself
            // back means the entry does not exist, and the null return then marks the end of the
            // list.
            var locId = LocalizationIdPrefix + id.ToString("D4");
            var text = Root.Instance.Localization.FormatString(locId);
            if (text == locId)
            {
                return null;
            }
            if (text.Length == 0)
            {
                // An empty entry becomes a single space so that it still produces a line instead
                // of ending the list.
                text = " ";
            }

            var tf = new Textfield();
            tf.Name = "line_" + id.ToString("D4");
            // The width is 86% of the viewport, and X centres the line. For example, a width of
            // 1000 gives 860 and X = 70.
            tf.Width = Root.Instance.LocalViewport.Width * .86f;
            tf.FontSize = 44;
            tf.TextColor32 = Color32.Yellow;
            tf.Align = TextFormatAlign.Center;
            tf.VAlign = TextFormatVAlign.Middle;
            tf.WordWrap = true;
            tf.HtmlText = text;
            tf.Height = tf.TextHeight;
            tf.X = (Root.Instance.LocalViewport.Width - tf.Width) / 2;
            AddChildAt(tf, 1);

            return new Tuple<int, Textfield>(id, tf);
        }

        protected void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Pop();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            Stage.TouchBegin -= Stage_TouchBegin;
            Stage.TouchMove -= Stage_TouchMove;
            Stage.TouchEnd -= Stage_TouchEnd;

            Mouse.InputReceived -= MouseScroll;
        }

        protected virtual void MouseScroll(object sender, EventArgs e)
        {
            if (mouse != null && mouse.Wheel != 0)
            {
                // The speed is reset on every event, so each wheel notch scrolls exactly 50 units.
                // A negative wheel value moves the content up, and a positive one moves it down.
                speedMouseScroll = 0;

                if (mouse.Wheel < 0)
                {
                    speedMouseScroll -= 50;
                    MoveLines(speedMouseScroll);
                }
                else
                {
                    speedMouseScroll += 50;
                    MoveLines(speedMouseScroll);
                }
            }
        }

        public Mouse Mouse { get { return mouse; } }
    }
}
