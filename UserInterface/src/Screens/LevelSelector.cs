/*
 * Lists levels in a scrolling column and starts the one the player picks through the level
 * manager. When the screen is added to the stage, LevelSelectoryType picks where the levels come
 * from. The screen then builds a main list along the right edge, a left-hand jump list of
 * hundred-step shortcuts, and a numeric text field in the bottom-left corner. Jump buttons and
 * typed numbers both steer the main list through its Value, and a confirmed number also taps the
 * row it lands on.
 */
using Game;
using Game.DataTables;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserInterface.Screens
{
    public class LevelSelector : Components.UIMenu
    {
        /// <summary>
        /// Read in OnAddedToStage to choose the level source and again when a level is loaded, so
        /// it has to be set before the screen is added to the stage.
        /// </summary>
        public Game.Levels.LevelType LevelSelectoryType { get; set; } = Game.Levels.LevelType.NonPostProgress;

        public UserInterface.Buttons.ButtonBack btnBack;
        public UserInterface.MovieClips.TextLevelSelector tfLevel;

        private Game.Levels.LevelManager levelManager;
        /// <summary>
        /// Rows of the main list are built from this list by position, so a row's item index is its
        /// index here.
        /// </summary>
        private IReadOnlyList<Game.DataTables.LevelData> levels;
        private UserInterface.Components.UIScrollingList levelList;

        public LevelSelector()
        {
            FocusIn += LevelSelector_FocusIn;
        }

        private void LevelSelector_FocusIn(object sender, EventArgs e)
        {
            // Whenever the screen gains focus, the shared top bar is hidden.
            MovieClips.Topbar.Instance.Hide(true);
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            this.levelManager = Root.GetGlobalComponent<Game.Levels.LevelManager>();

            switch (LevelSelectoryType)
            {
                case Game.Levels.LevelType.NonPostProgress:
                    var levelTable = Root.GetGlobalComponent<LevelDataTable>();
                    this.levels = levelTable.Levels;
                    break;
                case Game.Levels.LevelType.Bonus:
                    this.levels = this.levelManager.LevelLines[Game.Levels.LevelType.Bonus].Levels;
                    break;
                case Game.Levels.LevelType.PostProgress:
                    var postProgressManager = Root.GetGlobalComponent<Game.PostProgress.PostProgressManager>();
                    this.levels = postProgressManager.PostProgressLevels;
                    break;
            }

            btnBack.Anchor(HorizontalAnchor.Left, 32.0f);
            btnBack.Anchor(VerticalAnchor.Top, 32.0f + Root.topNotchSize);
            btnBack.TouchTap += BtnBack_TouchTap;

            // This button is never added to the stage; it only supplies a width, so the list
            // column is exactly one button wide and sits flush against the right edge.
            var btn = new UserInterface.MovieClips.LevelSelectorButton();
            var bounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(
                Root.Instance.LocalViewport.Width - btn.Width,
                Root.topNotchSize,
                btn.Width,
                this.LocalViewport.Height - Root.topNotchSize);

            this.levelList = new UserInterface.Components.UIScrollingList();
            this.levelList.InnerBounds = bounds;
            // The outer bounds grow past the inner ones by 5% of the height at each end, e.g. top
            // 40 and height 1000 become top -10 and height 1100.
            bounds.Top -= bounds.Height * 0.05f;
            bounds.Height += bounds.Height * 0.1f;
            this.levelList.OuterBounds = bounds;
            this.levelList.CreateItemFunction = CreateLevelSelectorItem;
            this.levelList.Layout = new VerticalLayout { HAnchor = HorizontalAnchor.Center };
            this.levelList.BoundsStretch = Root.Instance.LocalViewport.Height * 0.1f;
            this.levelList.ItemCount = levels.Count;
            this.AddChild(this.levelList);
            this.levelList.AutoScrollDuration = 100.0f;
            // Opens the list scrolled to the item whose index equals the saved count of completed
            // levels.
            this.levelList.Value = Root.GetGlobalComponent<Game.Components.PlayerSave>().LevelsCompleted;
            this.levelList.Y = 0;
            this.levelList.ScrollEase = Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut;

            tfLevel.Anchor(HorizontalAnchor.Left, 16.0f);
            tfLevel.Anchor(VerticalAnchor.Bottom, 16.0f);
            tfLevel.TouchTap += TfLevel_TouchTap;
            tfLevel.tf.TextChanged += Tf_TextChanged;
            tfLevel.MouseEnabled = tfLevel.MouseChildren = true;
            tfLevel.tf.KeyboardType = NativeTextfield.SoftKeyboardType.DecimalPad;
            this.AddChild(tfLevel);

            // The jump column is 400 wide and fills the gap between the back button and the text
            // field, with 16 of spacing at each end.
            var jumpListBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, btnBack.GetBounds(this).Bottom + 16,
                400, (tfLevel.GetBounds(this).Top - btnBack.GetBounds(this).Bottom) - 16);

            var jumpListContainer = new MovieClip();
            jumpListContainer.Graphics.BeginFill(Ixtarex.Engine.Color32.Black);
            jumpListContainer.Graphics.DrawRect(0, 0, jumpListBounds.Width, jumpListBounds.Height);
            jumpListContainer.X = jumpListBounds.X;
            jumpListContainer.Y = jumpListBounds.Y;

            var jumpList = new Components.UIScrollingList()
            {
                Layout = new VerticalLayout() { HAnchor = HorizontalAnchor.Center }
            };
            jumpList.InnerBounds = jumpListBounds;
            jumpList.OuterBounds = jumpListBounds;
            jumpList.CreateItemFunction = CreateJumpListItem;

            // Only levels with a positive LevelOrder are counted, and there is one shortcut per
            // hundred plus one, e.g. 250 gives 3 buttons labelled 0, 100 and 200.
            var counter = levels.Where(l => l.LevelOrder > 0).Count();
            jumpList.ItemCount = counter / 100 + 1;
            AddChild(jumpList);
            jumpList.Y = 0.0f;
            // The black rectangle is added after the list and set as its mask, which clips the
            // jump list to the column.
            AddChild(jumpListContainer);
            jumpList.Mask = jumpListContainer;
        }

        private DisplayObject CreateJumpListItem(int itemIndex, object[] args)
        {
            var item = new Buttons.ButtonGreen418x152();
            item.ScaleX = item.ScaleY = 0.66f;
            // The label is shown to the player and is also parsed back into the target index when
            // the button is tapped.
            item.Label = (itemIndex * 100).ToString();
            item.TouchTap += JumpButton_TouchTap;
            return item;
        }

        private void Tf_TextChanged(object sender, EventArgs args)
        {
            var textField = sender as Textfield;

            // Input is handled only when the text ends in a newline, which is how entry gets
            // confirmed; the stage handler is removed because entry is over.
            if (textField.Text.Length > 0 && textField.Text[textField.Text.Length - 1] == '\n')
            {
                Root.Instance.Stage.TouchBegin -= Stage_TouchBegin;

                // int.TryParse accepts the trailing newline as whitespace, and the number must be
                // a valid row index of the main list.
                if (int.TryParse(textField.Text, out var resultLevel) &&
                    resultLevel >= 0 && resultLevel < levelList.ItemCount)
                {
                    levelList.Value = resultLevel;
                    // Waits the list's scroll duration plus 50 before acting, then closes the
                    // keyboard and posts a simulated tap on the row at that index, which starts
                    // the level through LevelButton_TouchTap.
                    Ixtarex.Engine.UI.Animation.Tween.DelayedCall(this.levelList.AutoScrollDuration + 50.0f, _ => {
                        tfLevel.tf.DispatchFocusOut(new FocusEventArgs(true, false));
                        GameApplication.Instance.World.Context.Post(() => {
                            (levelList.GetItemByDataIndex(resultLevel) as MovieClips.LevelSelectorButton)
                                .DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TouchTap, true, true, 0, false, Vector2.Zero, Vector2.Zero));
                        });
                    });
                }
                else
                {
                    // For text that is not a number or is out of range, the keyboard closes after
                    // the same delay and the field is cleared.
                    Ixtarex.Engine.UI.Animation.Tween.DelayedCall(this.levelList.AutoScrollDuration + 50.0f, _ => { 
                        tfLevel.tf.DispatchFocusOut(new FocusEventArgs(true, false));
                        GameApplication.Instance.World.Context.Post(() =>
                        {
                            tfLevel.Label = string.Empty;
                        });
                    });
                }
            }
        }

        private void TfLevel_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            tfLevel.Label = string.Empty;
            // Focusing the native field raises the decimal keyboard, and the stage handler added
            // next closes it again on the next touch anywhere.
            tfLevel.tf.DispatchFocusIn(new FocusEventArgs(shiftPressed: true, requestFullscreenIfPossible: false));
            Root.Instance.Stage.TouchBegin += Stage_TouchBegin;
        }

        private void Stage_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            // Hide keyboard.
            Root.Instance.Stage.TouchBegin -= Stage_TouchBegin;
            tfLevel.tf.DispatchFocusOut(new FocusEventArgs(shiftPressed: true, requestFullscreenIfPossible: false));
            tfLevel.Label = string.Empty;
        }

        private void JumpButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var btn = touchEvent.CurrentTarget as Components.UIButton;
            // If the label does not parse, jumpIndex stays 0 and the list scrolls to the top.
            int.TryParse(btn.Label, out var jumpIndex);

            levelList.Value = jumpIndex;
        }

        private void BtnBack_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Pop();
        }

        private Ixtarex.Engine.UI.Flash.Display.DisplayObject CreateLevelSelectorItem(int itemIndex, object[] args)
        {
            var level = this.levels[itemIndex];

            var item = new MovieClips.LevelSelectorButton();
            item.Name = level.Id;
            // For example, item 12 reads "12 - " followed by the level name.
            item.Label = string.Format("{0} - {1}", itemIndex, level.Name);
            
            // A level with no name still gets a row, but the row has no tap handler and so cannot
            // start that level.
            if (!string.IsNullOrEmpty(level.Name))
            {
                item.TouchTap += LevelButton_TouchTap;
            }

            return item;
        }

        // When a button was clicked, start the corresponding level.
        private void LevelButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var levelName = ((MovieClips.LevelSelectorButton)sender).Name;
            // Finds the level again by the Id stored in the button's Name, then takes its position
            // in the list.
            var level = this.levels.Where(ld => ld.Id == levelName).First();
            int levelIndex = Ixtarex.Util.MoreLinq.IndexOf(this.levels, level);

            if(LevelSelectoryType == Game.Levels.LevelType.NonPostProgress)
            {
                // For the NonPostProgress source, the index passed on is one less than the row
                // position, e.g. row 5 loads with index 4.
                levelIndex--;
            }

            Root.GetGlobalComponent<Game.Levels.LevelManager>().LoadLevel(level, LevelSelectoryType, levelIndex);
        }
    }
}
