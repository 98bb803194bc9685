/*
 * Runs a board tile whose bonus of extra moves equals its destructible item's health.
 * ExtraMoveTileObserver subscribes to move, collection and before-hit events. A counted move
 * lowers the health after the move ends, and reaching zero swaps the tile via TileReplacer. A
 * collection or hit stops observing and adds the remaining health as moves, after a UI flyer lands
 * when one is configured. If a child OpenCloseItem exists, moves and hits are heard only while it
 * is open.
 */
using System;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Game.Scripts.Destructible;
using System.Linq;
using Game.Scripts.TapLogic;
using Game.Utils;

namespace Game.Scripts
{
    [Component("Scripts/ExtraMoveTile")]
    public class ExtraMoveTile : Component
    {
        public DestructibleItem DesctructibleItem { get; set; }

        public TileReplacer TileReplacer { get; set; }

        public UITargettedFlyerCreator CollectFlyerCreator { get; set; }

        public bool IsAlive => DesctructibleItem?.IsAlive() ?? false;

        private ExtraMoveTileObserver observer;
        private int moveBonusTotal;

        #region Component lifecycle

        public override void OnStart()
        {
            observer = new ExtraMoveTileObserver(this);
            observer.Start();
        }

        public override void OnStop() => observer.Stop();

        #endregion

        /// <summary>
        /// Does nothing once health is zero. The bonus is read before health is zeroed: health 3
        /// gives moveBonusTotal 3, which is added when the flyer completes, or at once when there
        /// is no flyer creator.
        /// </summary>
        public void Collect()
        {
            if (!IsAlive)
            {
                return;
            }

            moveBonusTotal = DesctructibleItem.CurrentHealth;

            if (CollectFlyerCreator != null)
            {
                CollectFlyerCreator.FlyerParameters.OnComplete += OnCollect;
                CollectFlyerCreator.CreateFlyer();
            }
            else
            {
                OnCollect();
            }

            DesctructibleItem.CurrentHealth = 0;
        }

        /// <summary>
        /// Each call removes one unit through TryToDestroy; if that leaves the item dead, the tile
        /// is replaced.
        /// </summary>
        public void DecreaseMoveBonus()
        {
            DesctructibleItem?.TryToDestroy(ClusterProviderType.User);

            if (!IsAlive)
            {
                ReplaceWithBall();
            }
        }

        public void ReplaceWithBall()
        {
            // Observation stops first, so no move, hit or collection handler reacts while the tile
            // is being replaced.
            observer.Stop();

            if (TileReplacer != null)
            {
                TileReplacer.ReplaceWithSpawnableGameObject();
            }
        }

        private void OnCollect()
        {
            AddMoves();
            PlayAddMovesSfx();
        }

        private void AddMoves() => World.GetGlobalComponent<GameLogic>().MoveCounterCondition.AddMoves(moveBonusTotal);

        private void PlayAddMovesSfx() => World.GetGlobalComponent<AudioGlobalActorComponent>().StartAction("sfx_ui_extra_moves_added");
    }

    /// <summary>
    /// Holds the event wiring for one ExtraMoveTile. Start must run before Stop, because Stop uses
    /// the components that Init caches.
    /// </summary>
    public class ExtraMoveTileObserver
    {
        private readonly ExtraMoveTile extraMoveTile;

        #region Global components

        private Scripts.Events.EventManager eventManager;
        private GameLogic gameLogic;

        #endregion

        #region Components of the extra move tile's gameobject

        private Tile tile;
        private DestructibleItem destructibleItem;
        private OpenCloseItem openCloseItem;

        #endregion


        public ExtraMoveTileObserver(ExtraMoveTile extraMoveTile)
        {
            this.extraMoveTile = extraMoveTile;
        }

        public void Start()
        {
            Init();
            StartObserving();
        }

        public void Stop() => StopObserving();

        private void Init()
        {
            if (extraMoveTile == null)
            {
                throw new ArgumentNullException(nameof(extraMoveTile));
            }

            eventManager = extraMoveTile.World.GetGlobalComponent<Scripts.Events.EventManager>();
            gameLogic = extraMoveTile.World.GetGlobalComponent<GameLogic>();
            tile = extraMoveTile.GetComponent<Tile>();
            destructibleItem = extraMoveTile.GetComponent<DestructibleItem>();
        }

        /// <summary>
        /// With no OpenCloseItem yet, it listens right away and watches for one to be added as a
        /// child later.
        /// </summary>
        private void StartObserving()
        {
            var openCloseItem = extraMoveTile.GameObject.GetComponentInChildren<OpenCloseItem>();
            if (openCloseItem != null)
            {
                InitOpenCloseItem(openCloseItem);
            }
            else
            {
                extraMoveTile.GameObject.AnyChildComponentAdded += GameObject_AnyChildComponentAdded;
                ListenMovingCollectionHit(true);
            }
        }

        private void StopObserving()
        {
            extraMoveTile.GameObject.AnyChildComponentAdded -= GameObject_AnyChildComponentAdded;
            gameLogic.OnMoveEnded -= GameLogic_OnMoveEnded;
            ListenMovingCollectionHit(false);
            ListenOpenCloseItem(false);
        }

        /// <summary>
        /// Drops any subscription made in StartObserving and re-adds it only if the item is open,
        /// so handlers are not attached twice; later opens and closes toggle them.
        /// </summary>
        private void InitOpenCloseItem(OpenCloseItem openCloseItem)
        {
            this.openCloseItem = openCloseItem;
            ListenMovingCollectionHit(false);

            if (openCloseItem.IsOpen)
            {
                ListenMovingCollectionHit(true);
            }

            ListenOpenCloseItem(true);
        }

        private void ListenOpenCloseItem(bool listen)
        {
            if (openCloseItem == null) return;

            if (listen)
            {
                openCloseItem.OnOpened += OpenCloseItem_OnOpened;
                openCloseItem.OnClosed += OpenCloseItem_OnClosed;
                openCloseItem.Destroying += OpenCloseItem_Destroying;
            }
            else
            {
                openCloseItem.OnOpened -= OpenCloseItem_OnOpened;
                openCloseItem.OnClosed -= OpenCloseItem_OnClosed;
                openCloseItem.Destroying -= OpenCloseItem_Destroying;
            }
        }

        private void OpenCloseItem_OnOpened() => ListenMovingCollectionHit(true);

        private void OpenCloseItem_OnClosed() => ListenMovingCollectionHit(false);

        private void OpenCloseItem_Destroying(Component obj)
        {
            ListenOpenCloseItem(false);
            ResetControlOfOpenCloseItem();
        }

        /// <summary>
        /// Once the item is destroyed, the tile acts as if it had none: removing and then adding
        /// leaves a single subscription whether or not the item was open.
        /// </summary>
        private void ResetControlOfOpenCloseItem()
        {
            ListenMovingCollectionHit(false);
            ListenMovingCollectionHit(true);
        }

        private void ListenMovingCollectionHit(bool listen)
        {
            if (listen)
            {
                eventManager.OnMoved += EventManager_OnMoving;
                tile.OnBeingCollected += Tile_OnBeingCollected;
                destructibleItem.OnBeforeHit += TextureChanger_OnBeforeHit;
            }
            else
            {
                eventManager.OnMoved -= EventManager_OnMoving;
                tile.OnBeingCollected -= Tile_OnBeingCollected;
                destructibleItem.OnBeforeHit -= TextureChanger_OnBeforeHit;
            }
        }

        /// <summary>
        /// Only the first OpenCloseItem added is used; the handler detaches itself before wiring
        /// that item.
        /// </summary>
        private void GameObject_AnyChildComponentAdded(object sender, ComponentListItemArgs arg)
        {
            if (arg.Component is OpenCloseItem openCloseItem)
            {
                extraMoveTile.GameObject.AnyChildComponentAdded -= GameObject_AnyChildComponentAdded;
                InitOpenCloseItem(openCloseItem);
            }
        }

        /// <summary>
        /// The moved-tile argument is ignored. A move counts against this tile only when the tile's
        /// IsInMagnetic is false and it lies in the stage's safe area; the decrease then waits for
        /// the move to end.
        /// </summary>
        private void EventManager_OnMoving(Tile tile)
        {
            if (!this.tile.IsInMagnetic && IsOnStage())
            {
                gameLogic.OnMoveEnded += GameLogic_OnMoveEnded;
            }
        }

        /// <summary>
        /// Unsubscribes itself, so each counted move lowers the bonus once.
        /// </summary>
        private void GameLogic_OnMoveEnded()
        {
            gameLogic.OnMoveEnded -= GameLogic_OnMoveEnded;
            extraMoveTile.DecreaseMoveBonus();
        }

        private void Tile_OnBeingCollected(Tile obj) => CollectExtraMoveTile();

        private void TextureChanger_OnBeforeHit(DestructibleItem obj) => CollectExtraMoveTile();

        /// <summary>
        /// Observation stops before Collect, so events raised while collecting are not handled
        /// again as hits or collections.
        /// </summary>
        private void CollectExtraMoveTile()
        {
            StopObserving();
            extraMoveTile.Collect();
        }

        private bool IsOnStage() => extraMoveTile.World.GetGlobalComponent<Level>().TilesOnStageInSafeArea.Contains(tile);
    }
}
