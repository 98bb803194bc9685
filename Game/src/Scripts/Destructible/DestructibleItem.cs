/*
 * Base for tile components whose look follows a health counter: every write to CurrentHealth calls
 * the subclass's RefreshItem. Health captured at creation is written back on start, and
 * TryToDestroy lowers it by one while IsAlive holds. Hit only raises OnBeforeHit for listeners and
 * leaves health unchanged. ChangeBodyForVfxDuration holds the tile's rigid body static while a hit
 * effect's animation plays.
 */
using System.Collections.Generic;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Scripts.Destructible
{
    public abstract class DestructibleItem : Ixtarex.Engine.Component, IFastAccess
    {
        public delegate void BeforeHitHandler(DestructibleItem destructibleItem);

        [Scriptable]
        public event BeforeHitHandler OnBeforeHit;

        public List<string> HitVfx { get; set; }

        public abstract int MaximumHealth { get; }
        public virtual bool WaitForHitVfx { get; set; } = false;

        protected int currentHealth = 1;
        /// <summary>
        /// Stays -1 until OnCreate copies the creation-time health; OnStart writes it back through
        /// the setter.
        /// </summary>
        protected int originalHealth = -1;

        private Tile Tile => GetComponent<Tile>();

        public virtual int CurrentHealth
        {
            get { return currentHealth; }
            set
            {
                currentHealth = value;
                RefreshItem();
            }
        }

        /// <summary>
        /// Effects are indexed by remaining health: with three entries, health 1 plays HitVfx[1],
        /// and health 3 or more gives null.
        /// </summary>
        public string CurrentHitVfx =>
            (HitVfx != null && CurrentHealth < HitVfx.Count) ? HitVfx[CurrentHealth] : null;

        public void Hit()
        {
            OnBeforeHit?.Invoke(this);
        }

        #region Engine Methods

        protected override void OnCreate()
        {
            base.OnCreate();
            originalHealth = CurrentHealth;
            // An item created at zero health skips the early refresh.
            if (CurrentHealth >= 1)
            {
                RefreshItem();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            CurrentHealth = originalHealth;
        }

        #endregion
        #region Public API

        protected abstract void RefreshItem();

        public virtual void TryToDestroy(ClusterProviderType providerType = ClusterProviderType.User)
        {
            if (IsAlive())
            {
                CurrentHealth--;
            }
        }

        public void ChangeBodyForVfxDuration(GameObject go)
        {
            var animator = go.GetComponent<EmbeddedAnimatorComponent>();
            if (animator != null && WaitForHitVfx && CurrentHealth > 0)
            {
                // The body stays static until the effect's clipEnd event, and is made dynamic
                // again only if the tile still exists.
                Tile.RigidBody.BodyType = Ixtarex.Engine.RigidBodyType2D.Static;
                animator.EventHandlers -= OnClipEnd;
                animator.EventHandlers += OnClipEnd;

                void OnClipEnd(object sender, AnimatorEventArgs e)
                {
                    // Events other than clipEnd keep the handler waiting for the clip's end.
                    var eventName = e.Name;
                    if (eventName != "clipEnd")
                        return;

                    animator.EventHandlers -= OnClipEnd;

                    if (Tile?.RigidBody != null && !Tile.GameObject.IsDisposed())
                    {
                        Tile.RigidBody.BodyType = Ixtarex.Engine.RigidBodyType2D.Dynamic;
                    }
                }
            }
        }

        /// <summary>
        /// The animation-changing and cycling subclasses override this to return true.
        /// </summary>
        public virtual bool IsAlive() => CurrentHealth > 0;

        public bool IsBarelyAlive() => CurrentHealth == 1;

        #endregion
    }
}
