/*
 * Delegates each CreateDelayedVfx call to the next VFX creator component in round-robin order.
 * OnStart must run before the first call, because it creates the endless enumerator those calls
 * advance.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/VfxCreatorCycler")]
    public class VfxCreatorCycler : Component, IVfxCreator
    {
        public List<Component> VfxCreatorComponentCycle
        {
            get { return vfxCreatorComponentCycle; }
            set
            {
                vfxCreatorComponentCycle = value;
                // Cast is deferred, so a component that does not implement IVfxCreator throws only
                // when the cycle enumerates it.
                vfxCreatorCycleEnumerable = value?.Cast<IVfxCreator>();
            }
        }

        public override void OnStart() => InitVfxCreatorCycleEnumerator();

        public void CreateDelayedVfx(System.Func<Vector3> worldPositionProvider)
        {
            // The generator never ends, so MoveNext keeps advancing; with an empty list, ElementAt
            // throws instead.
            vfxCreatorCycleEnumerator.MoveNext();
            vfxCreatorCycleEnumerator.Current.CreateDelayedVfx(worldPositionProvider);
        }

        private void InitVfxCreatorCycleEnumerator() => vfxCreatorCycleEnumerator = GetVfxCreatorCycle().GetEnumerator();

        private IEnumerable<IVfxCreator> GetVfxCreatorCycle()
        {
            var index = 0;
            while (true)
            {
                yield return vfxCreatorCycleEnumerable.ElementAt(index);
                // With three creators the indices run 0, 1, 2, 0, and the field is reread each
                // step, so a list set later is picked up.
                index = (index + 1) % vfxCreatorCycleEnumerable.Count();
            }
        }

        private List<Component> vfxCreatorComponentCycle;
        private IEnumerable<IVfxCreator> vfxCreatorCycleEnumerable;
        private IEnumerator<IVfxCreator> vfxCreatorCycleEnumerator;
    }
}
