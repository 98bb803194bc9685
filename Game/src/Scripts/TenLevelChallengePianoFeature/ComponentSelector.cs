/*
 * Maps an integer to a component by checking a list of ranges in order and returning the first one
 * that contains it. Each ComponentByRange pairs one range with its component.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/ComponentSelector")]
    public class ComponentSelector<TComponent> : Component
    {
        public List<ComponentByRange<TComponent>> AllComponentByRange { get; set; }

        public TComponent GetComponent(int value)
        {
            // First throws InvalidOperationException when no range holds the value. Where ranges
            // overlap, the earlier entry wins: with 0–2 then 2–4, the value 2 gets the first.
            var componentByRange =
                AllComponentByRange.First(componentByRange => componentByRange.IsWithingRange(value));
            return componentByRange.Component;
        }
    }

    public class ComponentByRange<TComponent>
    {
        public Range<int> Range { get; set; }
        public TComponent Component { get; set; }

        public bool IsWithingRange(int value)
        {
            // Both ends are inclusive, so Min 1 and Max 3 accept 1, 2 and 3.
            return Range.Min <= value && !(Range.Max < value);
        }
    }
}
