/*
 * Links a board tile to the rope and template interfaces by exposing the tile's attachment list,
 * and hides mark objects when a level begins. OnStart subscribes to the global EventManager's
 * level-start event and OnStop removes that subscription, so the handler runs only between the two
 * calls. The token accessors can read all four properties, but only Tile can be written. Writes to
 * the other three tokens are accepted and ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.BoardElements;
using Game.Scripts.Events;
using Game.Scripts.MarkMechanic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts
{
	[Component("Scripts/ColorContainer", false)]
	public class ColorContainer : Component, IRopable, ITemplatable, IFastAccess
	{
		static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
		
		public Tile Tile { get; set; }

		/// <summary>
		/// Reads through to Tile on each access, so Tile must be assigned before Attachments is
		/// used or a NullReferenceException follows.
		/// </summary>
		public List<Attachment> Attachments => Tile.Attachments;
		/// <summary>
		/// Evaluates to the string "Attachments" through nameof, so renaming the property updates
		/// this value too.
		/// </summary>
		public string AttachmentsTemplatePropertyName => nameof(Attachments);

		/// <summary>
		/// Looked up from the world on every access instead of being cached, so subscribing and
		/// unsubscribing each fetch it again.
		/// </summary>
		EventManager EventManager => World.GetGlobalComponent<EventManager>();

		public override void OnStart()
		{
			base.OnStart();
			EventManager.OnLevelStarted += OnLevelStarted;
		}

		public override void OnStop()
		{
			base.OnStop();
			EventManager.OnLevelStarted -= OnLevelStarted;
		}

		void OnLevelStarted()
		{
			// Building a List is what makes the ForEach call below possible, and it fixes the set
			// of marks before any of them are disabled.
			var marksObjs = GameObject
				.AllComponents
				.Where(c => c is Mark)
				.ToList();
			
			// Disables the whole game object that owns each mark, not just the Mark component.
			marksObjs.ForEach(m => m.GameObject.Enabled = false);
		}

        #region IFastAccess Implementation

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.SetFastValue(token, level - 1, value);
            else
                switch (token)
                {
                    case 1 /* Game.Scripts.ColorContainer.Tile */:
                        Tile = (Tile)value;
                        break;

                    // Attachments, AttachmentsTemplatePropertyName and EventManager have no
                    // setters. These cases only stop their tokens from throwing
                    // FastAccessException.
                    case 2 /* Game.Scripts.ColorContainer.Attachments */:

                    break;

                    case 3 /* Game.Scripts.ColorContainer.AttachmentsTemplatePropertyName */:

                    break;

                    case 4 /* Game.Scripts.ColorContainer.EventManager */:

                    break;

                    default:
                        throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValue(token, level - 1);
            else
                switch (token)
                {
                    case 1 /* Game.Scripts.ColorContainer.Tile */:
                        return Tile;

                    case 2 /* Game.Scripts.ColorContainer.Attachments */:
                        return Attachments;

                    case 3 /* Game.Scripts.ColorContainer.AttachmentsTemplatePropertyName */:
                        return AttachmentsTemplatePropertyName;

                    case 4 /* Game.Scripts.ColorContainer.EventManager */:
                        return EventManager;

                    default:
                        throw new FastAccessException(token);
                }
        }

        #endregion
        
        protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            lock (typeof(System.Collections.Generic.Dictionary<FastTokenKey, int>))
            {
                if (__FastAccessMap == null)
                    __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(4)
                    {
                        {new FastTokenKey("[Game.dll]Game.Scripts.ColorContainer", "Tile"), 1},
                        {new FastTokenKey("[Game.dll]Game.Scripts.ColorContainer", "Attachments"), 2},
                        {new FastTokenKey("[Game.dll]Game.Scripts.ColorContainer", "AttachmentsTemplatePropertyName"), 3},
                        {new FastTokenKey("[Game.dll]Game.Scripts.ColorContainer", "EventManager"), 4}
                    };

                int token;

                if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                    token = Component.GetFastToken(fastTokenKey, level + 1);
                else
                    token |= level << 24;

                return token;
            }
        }
    }
}
