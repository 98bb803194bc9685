/*
 * Wraps a tile taken out of a Container in an item that flips between open and closed after every
 * ended move. When the level starts, SpawnContent is deferred: it takes the tile from the
 * Container, makes it a static, non-replaceable body, attaches this item and then removes the
 * Container. A move flips State unless the holder tile is magnetic. The State setter passes the
 * change to the contained tile's ObjectDisabler, its IsInOCB flag and the animation, then raises
 * OnOpened or OnClosed. Shuffling, release and collection detach the item, and release and
 * collection also remove the holder tile from the level.
 */
using System;
using System.Linq;
using Game.BoardEffects;
using Game.Components;
using Ixtarex.Aspects;
using Game.Scripts.BoardElements;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Game.Scripts.LightningMechanic;

namespace Game.Scripts
{
    [Component("Scripts/OpenCloseItem", false)]
    public class OpenCloseItem : Attachment, IDarkenable, IReleaseable
	{	
		public enum ItemState
		{
		    Open, Close
		}
				
		public bool IsOpen => State == ItemState.Open;

		public bool ForceReleaseContentEnabled { get; set; } = true;
		
		public Action OnOpened;
		public Action OnClosed;
		public bool TakenByShuffle { get; set; } = false;
		public Tile ContainedTile { get; private set; }
		
		private ItemState state = ItemState.Open;
		/// <summary>
		/// Setting the same value does nothing, so the callbacks fire only on a real change.
		/// UpdateState runs before the callback, so listeners already see the updated tile flags.
		/// </summary>
		public ItemState State
		{
			get
			{
				return state;
			}
			set
			{
				if (state != value)
				{
					state = value;
					UpdateState();
				    
					if (value == ItemState.Open)
					{
						OnOpened?.Invoke();
					}
					else
					{
						OnClosed?.Invoke();
					}
				}
			}
		}

		//crate scale while in board
		private Vector3 inScale => Vector3.One * 0.9f;

		//tile scale when free (no crates)
		private Vector3 outScale => Vector3.One;

		/// <summary>
		/// This is the holder tile on this object, looked up on each access. It is not
		/// ContainedTile, which is the tile inside the item.
		/// </summary>
		private Tile openCloseTile => GetComponent<Tile>();

		#region Unity Methods

		public override void OnStart()
		{
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnLevelStarted += OnLevelStarted;

			GameLogic gameLogic = World.GetGlobalComponent<GameLogic>();
			// Removing the handler before adding it keeps it from being registered twice if
			// OnStart runs again.
			gameLogic.OnMoveEnded -= OnMoveEnded;
			gameLogic.OnMoveEnded += OnMoveEnded;
		}

		public void OnLevelStarted()
		{
			MeshObj = GameObject.FindObject("Mesh");
			
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
			
			// Spawning is posted through World.Context rather than run inline here.
			World.Context.Post(arg => SpawnContent(), this);
			
			Movable = false;
		}
		
		/// <summary>
		/// Re-arms the move handler only if this item's world position lies on the stage just
		/// entered, so items on other stages stop toggling.
		/// </summary>
		private void OnStageTransitionFinished(Stage obj)
		{
			GameLogic gameLogic = World.GetGlobalComponent<GameLogic>();
			gameLogic.OnMoveEnded -= OnMoveEnded;
			
			if (obj.IsPointOnStage(GameObject.WorldPosition.Sizzle.XY))
			{
				gameLogic.OnMoveEnded += OnMoveEnded;
			}
		}

		public override void OnStop()
		{
			World.GetGlobalComponent<GameLogic>().OnMoveEnded -= OnMoveEnded;
			
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnLevelStarted -= OnLevelStarted;
		    
			EventManager stageEventManager = World.GetGlobalComponent<EventManager>();
			stageEventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
		}

		#endregion

		#region Public Methods
		
		//generate open -> close -> open transition
		public ItemState NextState()
		{
			switch (State)
			{
				case ItemState.Open: return ItemState.Close;
				case ItemState.Close: return ItemState.Open;
				default: throw new NotImplementedException();
			}
		}
		
		/// <summary>
		/// Detaching and then attaching moves the item onto the tile "to". TakenByShuffle blocks a
		/// second pass until OnAfterShuffled clears it.
		/// </summary>
		public override void OnBeingShuffled(Tile to)
		{
			//prevent attaching again of the containing space
			if (TakenByShuffle)
				return;

			TakenByShuffle = true;
			OnDetach(to);
			OnAttach(to);
		}
		
		public override void OnAfterShuffled()
		{
			ContainedTile.GameObject.LocalScale = inScale;
			TakenByShuffle = false;
		}
		
		/// <summary>
		/// OnDetach subscribes this handler, and it removes itself on its first call. A tile is
		/// scaled back to full size only if it is not the contained tile and carries no
		/// OpenCloseItem.
		/// </summary>
		private void AfterTileLeave(Tile tile)
		{
			//happens every time ANY tile leaves - no need to logic
			ContainedTile.OnAfterShuffled -= AfterTileLeave;

			//room is empty including this
    		if (ContainedTile != tile && tile.Attachments.OfType<OpenCloseItem>().None())
			{
				tile.GameObject.LocalScale = outScale;
			}
		}

		public override void OnAttach(Tile tile)
		{
			ContainedTile = tile;
			ContainedTile.Destroying += OnBeingCollected;
			
			ContainedTile.GetComponent<RigidBody2D>().BodyType = RigidBodyType2D.Static;
			ContainedTile.IsReplaceable = false;
			ContainedTile.GameObject.LocalScale = inScale;
			
			ContainedTile.Attach(this, true);
		}

		public override void OnDetach(Tile to)
		{
			ContainedTile.Destroying -= OnBeingCollected;

			ContainedTile.IsInOCB = false;
			ContainedTile.IsInMagnetic = false;

    		// The contained tile becomes dynamic only when the target tile holds more than one
    		// OpenCloseItem.
    		int attachmentCount = to.Attachments.OfType<OpenCloseItem>().Count();
			if (attachmentCount > 1)
			{
			    ContainedTile.RigidBody.BodyType = RigidBodyType2D.Dynamic;
			}

			ContainedTile.OnAfterShuffled += AfterTileLeave;
			
			ContainedTile.Detach(this);
		}

		/// <summary>
		/// Detaches the item, stops the toggling and frees the contained tile at full size and
		/// dynamic. It then removes the holder tile from the Clusterizer and the Level and returns
		/// the freed tile.
		/// </summary>
		public Tile ReleaseContent()
		{
			OnDetach(ContainedTile);
			World.GetGlobalComponent<GameLogic>().OnMoveEnded -= OnMoveEnded;
			
			// OnDetach has just subscribed AfterTileLeave; it is removed here because release
			// already restores the scale itself.
			ContainedTile.OnAfterShuffled -= AfterTileLeave;
			ContainedTile.RigidBody.BodyType = RigidBodyType2D.Dynamic;

			ContainedTile.GameObject.LocalScale = outScale;

			World.GetGlobalComponent<Clusterizer>().NotifyTileRemoved(openCloseTile);
			World.GetGlobalComponent<Level>().RemoveTile(openCloseTile);
			
			return ContainedTile;
		}
		
		#endregion

		#region Logic

		/// <summary>
		/// Any item-to-show is detached before the content is released so it can replace the
		/// contained tile's mesh. The Container is removed even when it held no tile, and
		/// UpdateState then applies the current state, which starts as Open.
		/// </summary>
		private void SpawnContent()
		{		
			Container container = GetComponent<Container>();
			bool hasItemToShow = container.HasItemToShowContainerTemplate;
			GameObject detachedItem = null;
			if(hasItemToShow)
				container.DetachItemToShow(out detachedItem);
				
			ContainedTile = container.ReleaseContent();
			
			if (ContainedTile != null)
			{
				ContainedTile.Destroying += OnBeingCollected;
				ContainedTile.GetComponent<RigidBody2D>().BodyType = RigidBodyType2D.Static;
				ContainedTile.GameObject.LocalScale = container.ContainedItemParent.LocalScale;
				ContainedTile.IsReplaceable = false;
				ContainedTile.IsInMagnetic = openCloseTile.IsInMagnetic;
				ContainedTile.Attach(this, false);

				ContainedTile.GetComponent<ObjectDisabler>()?.ExceptionObjects.Add(GameObject);
				ContainedTile.GetComponent<IAnimationChanger>()?.ChangeAnimation();
				
				//replace contained items mesh with the item to show
				if (hasItemToShow)
				{
					ContainedTile.ReplaceMeshObj(detachedItem);
					EmbeddedAnimatorComponent emAnim = detachedItem.GetComponent<EmbeddedAnimatorComponent>();
					// The detached item's embedded animator, if it has one, is set to normal
					// speed.
					if(emAnim != null)
						emAnim.TimeScale = 1;
				}
			}

			GameObject.RemoveComponent(container);
			UpdateState();
		}

		private void OnMoveEnded()
		{
			// Holder tiles in a magnetic area keep their current state across moves.
			if (!openCloseTile.IsInMagnetic)
			{
				State = NextState();
			}
		}

		/// <summary>
		/// Close disables the contained tile through its ObjectDisabler and sets IsInOCB, and Open
		/// reverses both. The animation event is named after the state, "Open" or "Close".
		/// </summary>
		private void UpdateState()
		{
			if (ContainedTile != null)
			{
				switch (State)
				{
					case ItemState.Open:
						ContainedTile.GetComponent<ObjectDisabler>()?.Enable();
						ContainedTile.IsInOCB = false;
						break;
					case ItemState.Close:
						ContainedTile.GetComponent<ObjectDisabler>()?.Disable();
						ContainedTile.IsInOCB = true;
						break;
				}
			}

			AnimationActivator animationActivator;
			if ((animationActivator = GetComponent<AnimationActivator>()) != null)
			{
				animationActivator.TriggerEvent(State.ToString(), 0f);

				// In the two static render play modes, the animator jumps to time 1 and is updated
				// with a zero step, so the end pose shows at once.
				if (GameApplication.Instance.World.PlayMode == PlayMode.RenderAllSkeletonBonesAndStatic ||
				    GameApplication.Instance.World.PlayMode == PlayMode.RenderLastSkeletonBonesAndStatic)
				{
					animationActivator.Animator.Time = 1;
					animationActivator.Animator.FakeUpdate(0);
				}
			}
		}

		/// <summary>
		/// Runs when the contained tile is destroyed: it unhooks the handlers, detaches the item
		/// and removes the holder tile. World is null-checked in case it is already gone.
		/// </summary>
		public override void OnBeingCollected(Component tile)
		{
		    ContainedTile.Destroying -= OnBeingCollected;
 
			GameLogic gameLogic = World?.GetGlobalComponent<GameLogic>();
			if (gameLogic != null)
			{
				gameLogic.OnMoveEnded -= OnMoveEnded;
			}

			ContainedTile.Detach(this);
			
			Level level = World?.GetGlobalComponent<Level>();
			if (level != null && openCloseTile != null)
			{
				level.RemoveTile(openCloseTile);
			}
		}

		#endregion
		
		#region IDarkenable
		public TileLightUp TileLightUp { get; set; }
		/// <summary>
		/// Darkening acts on MeshObj, which OnLevelStarted assigns; before that these calls do
		/// nothing.
		/// </summary>
		public void DarkenTile() => MeshObj?.SetFadeToColorEnabled(true);
		public void ResetDarkening() => MeshObj?.SetFadeToColorEnabled(false);
		
		public void SetTileFadeColor(Color fadeTo) => MeshObj?.SetFadeToColorShaderParam(fadeTo);
		#endregion
	}
}
