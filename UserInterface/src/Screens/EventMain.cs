/*
 * Shows an event screen whose behaviour is supplied by a controller picked in the constructor from
 * the battle pass type. For the collection type, EventMainForCollection.Init builds a controller
 * that registers itself through SetController, which also gives the header its updater. Adding to
 * and removing from the stage run the base handling first and then forward to the controller.
 * Focus-in goes wholly through the controller, which receives the base implementation as a
 * callback and decides whether to run it.
 */
using System;
using Game;
using Game.Components;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Levels;
using Game.Narrative;
using Game.Online;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tutorials;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Logs;
using UserInterface;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using UserInterface.Screens;
using Type = Game.DataTables.CurrencyType;
using Ixtarex.Util;
using static UserInterface.Root;

namespace UserInterface.Screens
{
    [FastAccessProvided]
    public class EventMain : UIMenu
    {
        //MC Variables
        public UIButton btnInfo;
        public UIButton btnCheck;
        public UIButton btnHome;
        public UIButton btnShop;
        public UIButton btnAlbum;
        public UIButton btnPhotoWall;
        public UIButton btnStart;

        public UITimer timer;
        public ButtonOffers btnOffers;

        public EventMainHeader header;

        public TopbarSlotLife topbarLife;
        public TopbarSlotSC topbarSC;

        private IEventMainController controller;

        /// <summary>
        /// The back key acts as a tap on the home button, so it takes the same exit path as that
        /// button.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnHome;

        /// <summary>
        /// The Init call is what attaches a controller; a type matching neither case attaches none.
        /// </summary>
        public EventMain(BattlePassType typ)
        {
            switch(typ)
            {
                case BattlePassType.SideprogressBattlePass:
                {
                    EventMainForSideprogress.Init(this);

                    break;
                }
                case BattlePassType.CollectionBattlePass:
                {
                    EventMainForCollection.Init(this);

                    break;
                }
            }
        }

        /// <summary>
        /// Must run before the screen is added to the stage, since the stage and focus handlers
        /// call the controller; the header's updater also comes from the controller.
        /// </summary>
        public void SetController(IEventMainController controller)
        {
            this.controller = controller;
            header.SetCustomUpdater(controller.CreateHeaderUpdater());
        }

        protected sealed override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            //back key is handled by btnHome as we don't alter visuals of the event button and we don't need
            //to track level completes.
            HandleRedirectionsOnFocusIn = false;
            controller.OnAddedToStage(sender, e);
        }

        protected sealed override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            controller.OnRemovedFromStage(sender, e);
        }

        public sealed override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            // The base method is wrapped in a lambda because the controller cannot call base
            // itself; the controller decides if and when the default focus-in runs.
            controller.OnFocusIn(actionArgs, args => base.OnFocusIn(args));
        }

        /// <summary>
        /// Exposes the protected HandleRedirections to controllers; the collection controller reads
        /// true as meaning a redirection was taken and skips its normal focus-in work.
        /// </summary>
        internal bool CallHandleRedirections()
        {
            return HandleRedirections();
        }

        /// <summary>
        /// TLE redirection is handled by EventMain. All other redirections are handled by the Main Menu.
        /// </summary>
        public class TLERedirection : Redirection
        {
            public bool ToActiveEvent { get; set; }

            public CampaignDataTable.LocationData TLELocation { get; set; }

            /// <summary>
            /// Only code in this assembly can set this count.
            /// </summary>
            public int NumberOfStoriesToForce { get; internal set; }

            /// <summary>
            /// A positive story count marks a photo purchase redirection, e.g. 2 gives true and 0
            /// gives false.
            /// </summary>
            public bool IsPhotoPurchaseRedirection()
            {
                return NumberOfStoriesToForce > 0;
            }
        }
    }
}
