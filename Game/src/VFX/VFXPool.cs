/*
 * Spawns instances of one VFX file under this object and pre-warms an engine pool for its
 * template. It tracks each instance until it can be destroyed. Instances with a non-looping
 * animator are queued for release at clip end. Instances without an animator wait for an explicit
 * DestroyVfxInstance call. Queued instances are destroyed in OnUpdate, and a busy flag reports
 * whether any are still alive, so the level-end sequence can wait for them. Pause and Resume
 * freeze and restore only the animators and particle systems that were running.
 */
namespace Game.VFX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Game.BoardElements;
    using Game.DataTables;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Templates;
    using Ixtarex.Util;

    /// <summary>
    /// This GameObject component allows to preinstantiate a set of fixed quantity of VFXs.
    /// It also manages a lifetime of the VFX object.
    /// <para>
    /// Pooling settings are set using the <see cref="VFXData"/> 
    /// </para>
    /// </summary>
    public class VFXPool : Ixtarex.Engine.Component, ICustomPausable, IBoardActivity
    {
        private readonly VFXData vfxData;
        private EventHandler onExecutingChanged;
        /// <summary>
        /// Instances subscribed to clip-end release, which OnUpdate destroys once they reach
        /// releaseSet.
        /// </summary>
        private HashSet<GameObject> waitingForClipEnd = new HashSet<GameObject>();
        /// <summary>
        /// Instances with no animator, released only via DestroyVfxInstance.
        /// </summary>
        private HashSet<GameObject> instancesWithoutAnimator = new HashSet<GameObject>();
        /// <summary>
        /// Instances to destroy on the next OnUpdate; this set is emptied after each pass.
        /// </summary>
        private HashSet<GameObject> releaseSet = new HashSet<GameObject>();
        private GameObjectPool pool = null;
        /// <summary>
        /// Non-null only between Pause and Resume; holds the animators that Pause disabled.
        /// </summary>
        private HashSet<EmbeddedAnimatorComponent> pausedAnimators = null;
        /// <summary>
        /// Maps each paused particle system to the TimeScale it had before Pause set it to zero.
        /// </summary>
        private Dictionary<ParticleSystemComponent, float> pausedParticleSystems = null;
        private bool immediate = false;
        private bool isExecuting = false;

        public VFXPool(VFXData vfxData, bool immediate = false)
        {
            // Renames the host object after the VFX id, so pool objects are easy to find in the
            // hierarchy.
            GameObject.Name = vfxData.Id;
            GameObject.MakeNameUnique(RenameMode.Cascade);

            this.vfxData = vfxData;
            this.immediate = immediate;
        }

        public override void OnStart()
        {
            // Pooling runs in the background; until it finishes, pool stays null, which Clear
            // tolerates.
            PrePool().FireAndForgetTask();
        }

        public GameObject GetInstanceInPosition(Vector3 worldPosition)
        {
            // Loads the instance synchronously at the given position, so the caller receives a
            // ready object.
            var instance = World.Root.AddGameObjectFromFile(vfxData.Filename, position: worldPosition, options: CreateOptions.Synchronous);
            var animator = instance.GetComponent<EmbeddedAnimatorComponent>();
            if (animator != null)
            {
                // Looping is turned off so the clip ends and AnimatorEventHandler can accept its
                // clipEnd event.
                animator.Loop = false;
                if (vfxData.AutoReleaseAtClipEnd)
                {
                    animator.EventHandlers += AnimatorEventHandler;
                    waitingForClipEnd.Add(instance);
                }
            }
            else
            {
                // The warning is only logged when auto-release was requested, but the instance is
                // tracked either way.
                Log?.WarningWhen(vfxData.AutoReleaseAtClipEnd, "No animator on the VFX, release must be handled manually.");
                instancesWithoutAnimator.Add(instance);
            }

            // Adding to a tracking set may switch the busy flag from false to true.
            UpdateIsExecuting();

            // Parenting under the pool is what AddUnrootedClipsToReleaseSet relies on: a clip
            // whose Parent later becomes null is released.
            instance.Parent = this.GameObject;
            return instance;
        }

        public void DestroyVfxInstance(GameObject instance)
        {
            // Only animator-less instances are accepted, and each is queued once. Destruction
            // waits for the next OnUpdate.
            if (instancesWithoutAnimator.Contains(instance) && releaseSet.Contains(instance) == false)
            {
                releaseSet.Add(instance);
                UpdateIsExecuting();
            }
        }

        public override void OnUpdate()
        {
            AddUnrootedClipsToReleaseSet();

            // Each queued instance has its animator rewound to time zero, is dropped from
            // whichever tracking set holds it, and is then destroyed.
            foreach (var obj in releaseSet)
            {
                var animatorComponent = obj.GetComponent<EmbeddedAnimatorComponent>();
                if (animatorComponent != null)
                {
                    animatorComponent.Time = 0;
                }

                if (waitingForClipEnd.Contains(obj))
                {
                    waitingForClipEnd.Remove(obj);
                }
                else if (instancesWithoutAnimator.Contains(obj))
                {
                    instancesWithoutAnimator.Remove(obj);
                }
                else
                {
                    // this should never happen
                }

                obj.Destroy();
            }

            // The set is cleared after the loop, because changing it inside the foreach would
            // break enumeration.
            releaseSet.Clear();
            UpdateIsExecuting();
        }

        private void AddUnrootedClipsToReleaseSet()
        {
            // Where is lazy; it is evaluated inside ForEach and only writes to releaseSet, so
            // waitingForClipEnd is not changed while it is enumerated.
            var unrootedClips = waitingForClipEnd.Where(clip => clip.Parent == null);
            unrootedClips.ForEach(clip => releaseSet.Add(clip));
        }

        protected override void OnDestroy()
        {
            Clear();
        }

        private void Clear()
        {
            foreach (var instance in waitingForClipEnd)
            {
                instance.Destroy();
            }

            waitingForClipEnd.Clear();

            foreach (var instance in instancesWithoutAnimator)
            {
                instance.Destroy();
            }

            instancesWithoutAnimator.Clear();

            // The null check covers a pool whose PrePool task has not finished yet.
            pool?.Clean();

            UpdateIsExecuting();
        }

        /// <summary>
        /// Gets the engine's pool for the VFX template, marks it mandatory, and raises its current
        /// minimum size by InstancesToPrePool instead of replacing it. For example, a minimum of 2
        /// plus 3 to pre-pool gives 5.
        /// </summary>
        private async Task PrePool()
        {
            TObject template = await TObject.FromFileAsync(vfxData.Filename);
            this.pool = World.GetGameObjectPool(template);
            this.pool.Mandatory = true;

            // In immediate mode the new minimum is set at once; otherwise the method awaits the
            // asynchronous growth.
            if (immediate)
            {
                this.pool.MinSize += vfxData.InstancesToPrePool;
            }
            else
            {
                await this.pool.SetMinSizeAsync(this.pool.MinSize + vfxData.InstancesToPrePool);
            }
        }

        private void AnimatorEventHandler(object sender, AnimatorEventArgs e)
        {
            // The sender is cast to GameObject, so this handler assumes animators raise events
            // with their owning object as sender.
            var obj = (GameObject)sender;
            var animator = obj.GetComponent<EmbeddedAnimatorComponent>();
            var eventName = e.Name;
            if (eventName == "clipEnd")
            {
                // Only non-looping clips are released, and the handler unsubscribes, so each
                // instance is queued at most once.
                if (animator.Loop == false)
                {
                    this.releaseSet.Add(obj);
                    animator.EventHandlers -= AnimatorEventHandler;
                }
            }
        }

        void ICustomPausable.Pause()
        {
            // We want to pause only what is currently playing.
            if (pausedAnimators == null)
            {
                pausedAnimators = GameObject.AllComponents.OfType<EmbeddedAnimatorComponent>().Where(ea => ea.Enabled).ToHashSet();
                pausedAnimators.ForEach(ea => ea.Enabled = false);
            }

            if (pausedParticleSystems == null)
            {
                pausedParticleSystems = new Dictionary<ParticleSystemComponent, float>();
                // The original TimeScale is stored before it is set to zero, so Resume can
                // restore, say, 1.5 exactly.
                GameObject.AllComponents.OfType<ParticleSystemComponent>().Where(ps => ps.Enabled).ForEach(ps => pausedParticleSystems.Add(ps, ps.TimeScale));
                pausedParticleSystems.ForEach(kv => kv.Key.TimeScale = 0);
            }
        }

        void ICustomPausable.Resume()
        {
            if (pausedAnimators != null)
            {
                // Resetting the fields to null lets the next Pause take a fresh snapshot.
                pausedAnimators.ForEach(ea => ea.Enabled = true);
                pausedAnimators = null;
            }

            if (pausedParticleSystems != null)
            {
                pausedParticleSystems.ForEach(kv => kv.Key.TimeScale = kv.Value);
                pausedParticleSystems = null;
            }
        }

        bool IBoardActivity.IsExecuting => this.isExecuting;
        
        event EventHandler IBoardActivity.OnExecutingChanged
        {
            add => this.onExecutingChanged += value;
            remove => this.onExecutingChanged -= value;
        }
        
        /// <summary>
        /// Pools whose data does not block the level-end sequence never leave the idle state and
        /// never raise the change event.
        /// </summary>
        private void UpdateIsExecuting()
        {
            if (vfxData.BlocksLevelEndSequence == false)
            {
                return;
            }

            var wasExecuting = this.isExecuting;

            // The pool counts as busy while any instance is tracked or queued. Listeners are
            // notified only when this value flips.
            this.isExecuting = waitingForClipEnd.Any() || instancesWithoutAnimator.Any() || releaseSet.Any();

            if (this.isExecuting != wasExecuting)
            {
                this.onExecutingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
