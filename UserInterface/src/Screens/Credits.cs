/*
 * Scrolls the ordered credits table upward in an endless loop, creating text lines just below the
 * screen and destroying them once they pass the top. Each frame, UpdateCredits moves every line by
 * scrollSpeed plus a mouse-wheel offset, then fills gaps at both ends. Dragging on the stage
 * overrides scrollSpeed, and the speed then eases back to a default scaled to the viewport height.
 * Four invisible corner sprites record taps, and a tap sequence matching CheatCode toggles the FPS
 * counter.
 */
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Components;
using static Ixtarex.Engine.UI.Flash.Text.Textfield;

namespace UserInterface.Screens
{
    public class Credits : UIMenu
    {
        public TemplateBg bg;
        public MovieClip gradientBottom;
        public UIButton btnClose;

        /// <summary>
        /// Each entry pairs an index into creditsStrings with its on-screen Textfield. The list is
        /// kept in top-to-bottom order, so entry 0 is the topmost line.
        /// </summary>
        List<Tuple<int, Textfield>> CurrentLines;
        /// <summary>
        /// Pairs of localization id suffix and format type, sorted by the table's Order column.
        /// </summary>
        Tuple<string, string>[] creditsStrings;
        float scrollSpeed;
        float previousTouchPosY;

        public override InteractiveObject BackKeyHandler => this.btnClose;
		[AspectReplace(Priority = Game.Utilities.AspectPriority.AdminCommands)]
		private float defaultScrollSpeed = 2;

		// Cheat Codes
		private int[] CheatCode = new int[] { 0, 1, 2, 3 };
		/// <summary>
		/// The last four corner indices tapped, oldest first.
		/// </summary>
		private int[] CurrentCode = new int[4];

		// Mouse Wheel Scroll
		protected float speedMouseScroll = 0f;
		protected Ixtarex.Engine.Mouse mouse = GameApplication.Instance.GetSystem<InputManager>().Mouse;
		public Ixtarex.Engine.Mouse Mouse { get { return mouse; } }

		protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Fist setup the buttons that need setup in advance.
            bg.Width = Root.Instance.LocalViewport.Width;
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            gradientBottom.X = Root.Instance.LocalViewport.Width / 2;
            gradientBottom.Y = Root.Instance.LocalViewport.Height;
            gradientBottom.Width = Root.Instance.LocalViewport.Width;
            gradientBottom.MouseEnabled = false;

            // Then "start" the credits.
            defaultScrollSpeed = Root.Instance.LocalViewport.Height * 0.002f;
            scrollSpeed = defaultScrollSpeed;
            var credits = Root.GetGlobalComponent<CreditsDataTable>().Credits.ToList();

            creditsStrings = (from line in credits.OrderBy(line => line.Order)
                              select new Tuple<string, string>(line.Id, line.FormatType)).ToArray();

            this.btnClose.TouchTap += BtnClose_TouchTap;
            this.Stage.TouchBegin += Stage_TouchBegin;
            EnterFrame += UpdateCredits;
            Tuple<int, Textfield> currentLine = CreateLine(0);
            // The first line starts at the bottom edge, so the credits scroll in from below.
            currentLine.Item2.Y = Root.Instance.LocalViewport.Height;
            CurrentLines = new List<Tuple<int, Textfield>>
            {
                currentLine
            };

            // Buttons 0 to 3 sit top-left, top-right, bottom-left and bottom-right, and each is
            // reached through its own tap handler.
            for (int i = 0; i < 4; i++)
            {
                Sprite cheatSwitchButton = CreateCheatSwitchButton(i);
            }           
        }

        Sprite CreateCheatSwitchButton(int index)
        {
            Sprite cheatSwitchButton = new Sprite();
            cheatSwitchButton.Name = "CheatSwitchButton_" + index;
            cheatSwitchButton.Graphics.BeginFill(0x00000000);
            cheatSwitchButton.Alpha = 0;
            // Each button covers 20% of the viewport's width and height.
            cheatSwitchButton.Graphics.DrawRect(0, 0, Root.Instance.LocalViewport.Width * 0.2f, Root.Instance.LocalViewport.Height * 0.2f);
            cheatSwitchButton.TouchTap += CheatSwitchButton_TouchTap;
            AddChild(cheatSwitchButton);
            cheatSwitchButton.X = (index % 2 == 0) ? 0 : Root.Instance.LocalViewport.Width - cheatSwitchButton.Width;
            cheatSwitchButton.Y = (index < 2) ? 0 : Root.Instance.LocalViewport.Height - cheatSwitchButton.Height;

            return cheatSwitchButton;
        }

        void CheatSwitchButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Sprite target = touchEvent.CurrentTarget as Sprite;
            // Reads the index from the last character of the name, which works because the indices
            // are single digits.
            int index = int.Parse(target.Name.Substring(target.Name.Length - 1));
            bool cheatCodeCorrect = true;
            // Shifts the history left by one while checking that the three kept taps match the
            // first three CheatCode entries. For example, with history {x,0,1,2}, tapping corner 3
            // shifts it to {0,1,2,3} and toggles the counter.
            for (int i = 0; i < CurrentCode.Length - 1; i++)
            {
                CurrentCode[i] = CurrentCode[i + 1];
                if (CurrentCode[i] != CheatCode[i])
                {
                    cheatCodeCorrect = false;
                }
            }
            CurrentCode[3] = index;
            if (cheatCodeCorrect && index == CheatCode[3])
            {
                Root.ShowFpsCounter = !Root.ShowFpsCounter;
            }
        }

        void Stage_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            this.Stage.TouchBegin -= Stage_TouchBegin;
            // Touching stops the scroll at once. Only one TouchBegin subscription exists at a
            // time, because it is swapped for the move and end handlers here and restored in
            // Stage_TouchEnd.
            scrollSpeed = 0;
            this.Stage.TouchEnd += Stage_TouchEnd;
            this.Stage.TouchMove += Stage_TouchMove;
            this.previousTouchPosY = touchEvent.GlobalPos.Y;
        }

        void Stage_TouchMove(object sender, TouchEventArgs touchEvent)
        {
            float dif = this.previousTouchPosY - touchEvent.GlobalPos.Y;
            if(dif != 0)
            {
                // A finger moving up 5 units between events gives dif 5 and a speed of 20, so the
                // lines follow the drag four times faster.
                scrollSpeed = dif * 4;
                this.previousTouchPosY = touchEvent.GlobalPos.Y;
            }
        }

        void Stage_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            this.Stage.TouchMove -= Stage_TouchMove;
            this.Stage.TouchEnd -= Stage_TouchEnd;
            this.Stage.TouchBegin += Stage_TouchBegin;
        }

        void UpdateCredits(object sender, EventArgs e)
        {
            Tuple<int, Textfield> lastLine = null;

			// Reset every frame, so one wheel notch moves the lines by 50 units for one frame
			// only.
			speedMouseScroll = 0f;
			if (mouse != null) { 
				if (mouse.Wheel < 0) { // Mouse wheel down, scroll up
					speedMouseScroll += 50f;
				}
				else if (mouse.Wheel > 0) { // Mouse wheel up, scroll down
					speedMouseScroll -= 50f;
				}
			}

			// Move credits and delete space beyond top of screen.
			float lastLineBottomPos = 0;
            // i is decremented after each removal so the next line, now at the same index, is not
            // skipped. lastLineBottomPos ends as the bottom of the last line visited.
            for (int i = 0; i < CurrentLines.Count; i++)
            {
                lastLine = CurrentLines[i];
                var tf = lastLine.Item2;
                tf.Y -= this.scrollSpeed + this.speedMouseScroll;
                lastLineBottomPos = tf.Y + tf.TextHeight;
                if (lastLineBottomPos < 0)
                {
                    RemoveChild(tf);
                    CurrentLines.RemoveAt(i--);
                }
            }

            // Add new stuff at the end while we have space.
            while (lastLineBottomPos < Root.Instance.LocalViewport.Bottom)
            {
                // CreateLine wraps an index past the end back to 0, so the credits restart
                // directly after the last entry.
                lastLine = CreateLine(lastLine.Item1 + 1);
                lastLine.Item2.Y = lastLineBottomPos + 16;
                CurrentLines.Add(lastLine);

                // Uses the larger of text height and field height, so the next line starts below
                // whichever extends further.
                lastLineBottomPos = lastLine.Item2.Y + Math.Max(lastLine.Item2.TextHeight, lastLine.Item2.Height);
            }

            // Add even MORE SPAAAAAACE! Even MORE SPAAAAAACE!
            while (CurrentLines[0].Item2.Y > 0)
            {
                int lineIndex = CurrentLines[0].Item1 - 1;

                // When the topmost line is the first credit and its top is still above the
                // viewport's bottom edge, nothing is added above it. This leaves empty space
                // before the start.
                if (lineIndex < 0 && CurrentLines[0].Item2.Y < Root.Instance.LocalViewport.Bottom)
                {
                    break;
                }

                lastLine = CreateLine(lineIndex);
                lastLine.Item2.Y = CurrentLines[0].Item2.Y - 16 - lastLine.Item2.TextHeight;
                if (lineIndex < 0)
                {
                    // A line wrapped to the last credit is placed a further viewport height
                    // higher, so scrolling backwards past the start shows a screen-tall gap before
                    // the end of the list.
                    lastLine.Item2.Y -= Root.Instance.LocalViewport.Height;
                }

                CurrentLines.Insert(0, lastLine);
            }

            // Eases back 10% of the way each frame: a drag speed of 40 with a default of 2 becomes
            // 36.2 on the next frame.
            this.scrollSpeed = GameMath.Lerp(this.scrollSpeed, this.defaultScrollSpeed, 0.1f);

        }

        Tuple<int, Textfield> CreateLine(int id)
        {
            // -1 maps to the last entry, and any index at or beyond the length maps to 0.
            if (!(id < creditsStrings.Length)) id = 0; // Loooop
            else if (id < 0) id = creditsStrings.Length - 1; // insane loop

            Tuple<string, string> textInfo = creditsStrings[id];
            string line = null;
            // Section and job titles start with a line break for extra space above. An unknown
            // format leaves the prefix null, so only the localized text is used.
            switch (textInfo.Item2)
            {
                case "Section Title":
                    line = "<font size='64' color='#edd63b'><br>";
                    break;
                case "Job Title":
                    line = "<font size='54' color='#f7f4c0'><br>";
                    break;
                case "Name":
                    line = "<font size='64' color='#ffffff'>";
                    break;
                case "Short Text":
                    line = "<font size='44' color='#f7f4c0'>";
                    break;
                case "Long Text":
                    line = "<font size='34' color='#e4d7a7'>";
                    break;
                default:
                    break;
            }
            line += Root.Instance.Localization.FormatString((LocId)("Credits." + textInfo.Item1));

            Textfield tf = new Textfield();
            // Zero-padded to four digits, for example "line_0007".
            tf.Name = "line_" + id.ToString("D4");
            tf.Width = Root.Instance.LocalViewport.Width * 0.86f;
            tf.Align = TextFormatAlign.Center;
            tf.VAlign = TextFormatVAlign.TOP;
            tf.WordWrap = true;
            tf.HtmlText = line;
            tf.Height = tf.TextHeight;
            tf.X = (Root.Instance.LocalViewport.Width - tf.Width) / 2;
            // Inserted at child index 1, so lines stack above the child at index 0 and below
            // children that sit above it in the list.
            AddChildAt(tf, 1);

            return new Tuple<int, Textfield>(id, tf);
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Pop();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            this.btnClose.TouchTap -= BtnClose_TouchTap;
            this.Stage.TouchBegin -= Stage_TouchBegin;
            this.Stage.TouchEnd -= Stage_TouchEnd;

        }
    }
}
