/*
 * Listens to the global EventManager's tile-collected event while active. For each ball tile
 * collected without being replaced, it maps the tile's tag to a ball color. It then passes that
 * color, in list order, to each configured component that implements IBallCollectedHandler.
 */
using Game.Scripts.Events;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	public class BallCollectPrioritizer : Component
	{
		[Expose, ShowInEditor, InspectorOrder( 1 )]
		public List<Component> PrioritizedHandlers
		{
			get => handlers;
			set
			{
				handlers = value;
				// OfType is lazy, so later changes to the same list are seen on the next
				// notification. Components that don't implement the interface are skipped, and a
				// null list turns notification into a no-op.
				ballCollectedHandlers = PrioritizedHandlers?.OfType<IBallCollectedHandler>();
			}
		}

		private List<Component> handlers;
		private IEnumerable<IBallCollectedHandler> ballCollectedHandlers;

		private EventManager EventManager { get => World.GetGlobalComponent<EventManager>(); }

		public override void OnActivate()
		{
			EventManager.OnTileCollected += OnTileCollected;
		}

		public override void OnDeactivate()
		{
			EventManager.OnTileCollected -= OnTileCollected;
		}

		private void OnTileCollected( Tile tile, bool replaced )
		{
			if (tile.IsBall && !replaced)
			{
				var ballColor = BallColorUtils.GetBallColorByTagName( tile.Tag );
				NotifyHandlers( ballColor );
			}
		}

		private void NotifyHandlers( BallColorUtils.BallColor ballColor ) => ballCollectedHandlers?.ForEach( handler => handler?.OnBallCollected( ballColor ) );
	}
}
