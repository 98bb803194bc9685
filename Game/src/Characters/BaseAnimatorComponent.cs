/*
 * Base for components that react to events from an EmbeddedAnimatorComponent found by GetComponent
 * and that drive its clip name and loop flag. OnStart finds the animator, subscribes to its events
 * and then calls the subclass's SetUpOnStart. OnStop unsubscribes and then calls TearDownOnStop,
 * and each animator event is passed on to HandleEvent. SetClipName and SetLoop write to that
 * animator and, when the recursive settings ask for it, to every EmbeddedAnimatorComponent in
 * GameObject.AllComponents.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using static Ixtarex.Engine.World;
using Ixtarex.Util;

namespace Game.Characters
{
    public abstract class BaseAnimatorComponent : Component
    {
        public bool SetClipNameRecursively { get; set; } = false;
        /// <summary>
        /// DoNothing leaves the other animators alone, AlwaysTrue and AlwaysFalse override the
        /// value passed to SetLoop for them, and any other value passes that value through
        /// unchanged.
        /// </summary>
        public LoopMode SetLoopRecursively { get; set; } = LoopMode.DoNothing;

        /// <summary>
        /// Stays null when no EmbeddedAnimatorComponent was found, so every use checks for null
        /// first.
        /// </summary>
        protected EmbeddedAnimatorComponent animator = null;

        /// <summary>
        /// Sealed, so subclasses hook in through SetUpOnStart; the subscription comes first, so
        /// events raised during setup already reach HandleEvent.
        /// </summary>
        public sealed override void OnStart()
        {
            base.OnStart();

            animator = GetComponent<EmbeddedAnimatorComponent>();
            if (animator != null) 
            {
                animator.EventHandlers += Animator_EventHandlers;
            }

            SetUpOnStart();
        }

        public sealed override void OnStop()
        {
            base.OnStop();

            if (animator != null) 
            {
                animator.EventHandlers -= Animator_EventHandlers;
            }

            TearDownOnStop();
        }

        private void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            HandleEvent(e);
        }

        protected abstract void SetUpOnStart();

        protected abstract void TearDownOnStop();

        protected abstract void HandleEvent(AnimatorEventArgs e);

        protected void SetClipName(string clipName)
        {
            if (animator != null) 
            {
                animator.CurrentClipName = clipName;
            }
            if (SetClipNameRecursively)
            {
                // The animator found at start may be in this list too, in which case it is set
                // twice with the same name.
                GameObject.AllComponents.OfType<EmbeddedAnimatorComponent>()
                    .ForEach(x => x.CurrentClipName = clipName);
            }
        }

        protected void SetLoop(bool loop)
        {
            if (animator != null) {
                animator.Loop = loop;
            }
            if (SetLoopRecursively != LoopMode.DoNothing)
            {
                switch (SetLoopRecursively)
                {
                    case LoopMode.AlwaysTrue:
                        loop = true;
                        break;
                    case LoopMode.AlwaysFalse:
                        loop = false;
                        break;
                }
                // Example: with AlwaysFalse, SetLoop(true) first sets the own animator to true,
                // then sets every animator in AllComponents to false, including the own one if it
                // is listed.
                GameObject.AllComponents.OfType<EmbeddedAnimatorComponent>()
                    .ForEach(x => x.Loop = loop);
            }
        }
    }
}
