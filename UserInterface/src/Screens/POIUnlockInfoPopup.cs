/*
 * Shows a popup explaining when a character becomes unlocked. When it is added to the stage, it
 * looks up the character by the id given to the constructor. It then fills the title, unlock
 * description, name and a levels-completed progress bar and fraction from the player's save, and
 * loads the character's model into the render clip. If the id is not found, the text and render
 * are left as they are. The close button still pops the menu stack in that case.
 */
using System;
using Game;
using Game.Components;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Components;

namespace UserInterface.Screens
{
    [FastAccess(Factory = Fctr.Uf)]
    public class POIUnlockInfoPopup : UIMenu
    {
        public TemplateBg           bg;
        public Textfield            textTitle;
        public Textfield            textName;
        public Textfield            textUnlock;
        public Textfield            textProgress;
        public UIProgressBar        progressBar;
        public MovieClip            render;
        public UIButton             btnClose;
        private readonly string     characterId;

        public POIUnlockInfoPopup(string characterId)
        {
            this.characterId     = characterId;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            bg.BgTemplateName   = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Center);

            CharacterData data;
            if(Root.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue(characterId, out data))
            {
                int levelsCompleted = Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
                textTitle.HtmlText  = Root.Instance.Localization.FormatString((LocId)"UI.POIUnlockInfoPopup", data.UnlockLevel);
                // Progress is levels completed over the unlock level, clamped to 0..1: 3 of 10
                // gives 0.3, while 12 of 10 gives 1.2, which is shown as a full bar.
                progressBar.SetInitValue(GameMath.Clamp01((float)levelsCompleted/data.UnlockLevel));
                textProgress.HtmlText   = Root.Instance.Localization.FormatString((LocId)"UI.Fraction", levelsCompleted.ToString(), data.UnlockLevel);
                textUnlock.HtmlText     = Root.Instance.Localization.FormatString((LocId)"UI.POIUnlockLevelDesc", data.UnlockLevel);
                textName.HtmlText       = Root.Instance.Localization.FormatString(data.NameLocId);
                // The model load is not awaited, so setup finishes and the popup is usable before
                // the character appears.
                FlashTools.LoadCharacterAsync(render, data).FireAndForgetTask();
            }
            
            btnClose.TouchTap += BtnClose_TouchTap; 
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Pop();
        }

        
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
