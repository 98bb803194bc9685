/*
 * A text label that, once on stage, reads as go to next island or go to previous island. When
 * tapped, it searches the main menu map for the matching location object and taps that object's
 * navigation component.
 */
using Ixtarex.Aspects;
using System;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components.Interactibles;
using Game;
using Ixtarex.Engine;
using Game.Scripts;

namespace UserInterface.MovieClips
{
    public class IslandNavigationIndicator : UITextField
    {
        bool IsNext;

        public IslandNavigationIndicator(bool IsNext)
        {
            this.IsNext = IsNext;
            AddedToStage += new EventHandler(IslandNavigationIndicator_AddedToStage);
        }

        void IslandNavigationIndicator_AddedToStage(object sender, EventArgs e)
        {
            LabelID = IsNext ? "UI.GotoNextIsland" : "UI.GotoPreviousIsland";
            // Subscribed on every staging; the previous subscription is removed first, so re-adding
            // the clip keeps a single tap handler.
            TouchTap -= IslandNavigationIndicator_TouchTap;
            TouchTap += IslandNavigationIndicator_TouchTap;
            MouseEnabled = true;
        }

        private void IslandNavigationIndicator_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var map = Root.GetGlobalComponent<MainMenuLogic>().Map;
            // The name search includes nested children, and the chosen name follows the same flag
            // as the label text.
            var nav = map.GameObject.GetChildByName(IsNext ? "Loc_Next" : "Loc_Previous", true).GetComponent<Navigational>();
            // The null check skips the tap when no navigation component is found.
            nav?.Tap();
        }
    }
}
