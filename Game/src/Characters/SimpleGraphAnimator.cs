/*
 * Plays animation clips as a random walk over a weighted graph. It starts at StartClip without
 * looping, and each time a clip ends it picks the next clip from the current clip's entry in
 * WeightedAnimGraph.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters
{

    public class SimpleGraphAnimator : BaseAnimatorComponent
    {
        public string StartClip { get; set; }

        public Dictionary<string, Dictionary<string, int>> WeightedAnimGraph;

        protected override void SetUpOnStart()
        {
            SetLoop(false);
            SetClipName(this.StartClip);
        }

        protected override void TearDownOnStop()
        {
        }

        protected override void HandleEvent(AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // Every clip that can be reached needs an entry here, or the dictionary lookup
                // throws KeyNotFoundException.
                Dictionary<string, int> adjacents = WeightedAnimGraph[animator.CurrentClipName];
                var nextAnim = Random.WeightedPick(adjacents.Keys, key => adjacents[key]);
                SetClipName(nextAnim);
            }
        }
    }

}
