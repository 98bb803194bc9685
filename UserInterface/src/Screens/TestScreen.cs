/*
 * Debug screen that shows a green "TestScreen" label, pops the menu stack when the back button is
 * tapped and steps a clip one frame forward on each tap.
 */
using System;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Components;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    public class TestScreen : UIMenu
    {
        public btnBack btnBack;
        public MovieClip testValami;
        
        public TestScreen() : base()
        {           
            // Built in the constructor, so the label is a child before the screen is ever added to
            // the stage.
            Textfield debugText = new Textfield();
            debugText.TextColor32 = Color32.Green;
            debugText.FontSize = 26;
            debugText.Text = "TestScreen";
            AddChild(debugText);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            btnBack.TouchTap += BtnBack_TouchTap;
            testValami.TouchTap += TestValami_TouchTap;
        }

        private void BtnBack_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Pop removes whatever menu is on top of the stack.
            Root.Instance.MenuStack.Pop();
        }

        private void TestValami_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Each tap advances the clip by exactly one frame.
            testValami.NextFrame();
        }

    }
}
