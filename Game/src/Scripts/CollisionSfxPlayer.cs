/*
 * Plays a sound action whenever a configured 2D collider reports the start of a collision.
 * Activation and deactivation add and remove the collision handler, but only after Validate
 * confirms that both Collider2D and SfxActionLabel are set. On each collision, the handler asks
 * the world's AudioGlobalActorComponent to start the action named by the label. Both properties
 * can also be reached through the token accessors, where token 1 is Collider2D and token 2 is
 * SfxActionLabel.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.VSS;
using System.Text;

namespace Game.Scripts
{
    public class CollisionSfxPlayer : Component , IFastAccess
    {
        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        
        public Collider2D Collider2D{get; set; }

        public string SfxActionLabel{get; set; }

        public override void OnActivate() => ListenCollisionEnter2D(true);
		public override void OnDeactivate() => ListenCollisionEnter2D(false);

		/// <summary>
		/// Validate runs on both paths. If either property is cleared while the component is
		/// active, deactivation logs an error and leaves the handler attached to the collider.
		/// </summary>
		void ListenCollisionEnter2D(bool listen)
		{
			if (!Validate())
				return;

			if (listen)
			{
				Collider2D.OnCollisionEnter2D += Collider2D_OnCollisionEnter2D;
			}
			else
			{
				Collider2D.OnCollisionEnter2D -= Collider2D_OnCollisionEnter2D;
			}
		}
		void Collider2D_OnCollisionEnter2D(CollisionData2D obj) => PlaySfx();

		/// <summary>
		/// The null-conditional call skips playback without error when the world has no
		/// AudioGlobalActorComponent.
		/// </summary>
		void PlaySfx()
		{
			World
				.GetGlobalComponent<AudioGlobalActorComponent>()
				?.StartAction(SfxActionLabel);
		}

		/// <summary>
		/// Checks every requirement instead of stopping at the first failure, so one log entry
		/// lists all problems. With both properties unset, it logs the type name followed by two
		/// lines.
		/// </summary>
		bool Validate()
		{
			var isValid = true;

			var strBuilder = new StringBuilder();

			strBuilder.AppendLine(nameof(CollisionSfxPlayer));

			if (Collider2D == null)
			{
				isValid = false;
				strBuilder.AppendLine($"{nameof(Collider2D)} is missing");
			}

			if (string.IsNullOrEmpty(SfxActionLabel))
			{
				isValid = false;
				strBuilder.AppendLine($"{nameof(SfxActionLabel)} is null or empty");
			}

			if (!isValid)
			{
				Log.Err(strBuilder.ToString());
			}

			return isValid;
		}

        #region IFastAccess Implementation

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.SetFastValue(token, level - 1, value);
            else
                switch (token)
                {
                    case 1 /* Game.Scripts.CollisionSfxPlayer.Collider2D */:
                        Collider2D = (Collider2D)value;
                        break;

                    case 2 /* Game.Scripts.CollisionSfxPlayer.SfxActionLabel */:
                        SfxActionLabel = (string)value;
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
                    case 1 /* Game.Scripts.CollisionSfxPlayer.Collider2D */:
                        return Collider2D;

                    case 2 /* Game.Scripts.CollisionSfxPlayer.SfxActionLabel */:
                        return SfxActionLabel;

                    default:
                        throw new FastAccessException(token);
                }
        }

        #endregion
        
        protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            // Locking on a shared type object serializes the lazy map creation with the other
            // classes that lock the same object.
            lock (typeof(System.Collections.Generic.Dictionary<FastTokenKey, int>))
            {
                if (__FastAccessMap == null)
                    __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(2)
                    {
                        {new FastTokenKey("[Game.dll]Game.Scripts.CollisionSfxPlayer", "Collider2D"), 1},
                        {new FastTokenKey("[Game.dll]Game.Scripts.CollisionSfxPlayer", "SfxActionLabel"), 2}
                    };

                int token;

                // Keys this class does not own go to Component with level+1. Owned keys get the
                // caller's level packed from bit 24 up.
                if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                    token = Component.GetFastToken(fastTokenKey, level + 1);
                else
                    token |= level << 24;

                return token;
            }
        }
    }
}
