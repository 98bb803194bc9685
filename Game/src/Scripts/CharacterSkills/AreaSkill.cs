/*
 * Base for skills that act on an area chosen by an AreaOfEffect. On start it gives the area its
 * tile collection and scoring functions, keeps it disabled until PrepareSkill, and listens for its
 * ready event. CalcDelay can snap tile delays into a fixed number of equal time steps.
 */
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace Game.Scripts.CharacterSkills
{
    public abstract class AreaSkill : CharacterSkill, IAreaSkill, IFastAccess
    {
        [FastAccess]
        public AreaOfEffect AreaOfEffect { get; set; }

        [FastAccess]
        public int SectionCount { get; set; } = 0;

        /// <summary>
        /// Subclasses score each candidate cluster; the AreaOfEffect uses this to rank placements.
        /// </summary>
        protected abstract float CalculatePlacementScore(Cluster tiles);

        protected override void OnSkillStart()
        {
            AreaOfEffect.SetCollectTilesFunction(CollectAvailableTiles);
            AreaOfEffect.SetScoringFunction(CalculatePlacementScore);
            AreaOfEffect.Enabled = false;
            AreaOfEffect.OnReady += Prepared;
        }

        protected override void OnSkillStop()
        {
            // Unhooks the ready handler so that a stopped skill no longer reacts to the area.
            AreaOfEffect.OnReady -= Prepared;
        }

        protected override void PrepareSkill()
        {
            AreaOfEffect.Enabled = true;
        }

        //Updates standard logic to also accomodate setting SectionCount
	    public override Time CalcDelay(Tile tile, int affectedTilesCount)
	    {
            Time actualDelay = ActionDelayCalculator.CreateFromSkill(this).CalculateActionDelay(tile);
            if (SectionCount > 0)
            {
                // Example: offset 0, duration 1000 ms, SectionCount 4 and a computed 630 ms give
                // progress 0.63. Truncating 2.52 to 2 gives 0.5, so the delay is 500 ms.
                float timeProgress = (actualDelay - TileActionOffset) / TileActionDuration;
                float percentOfProgressPerSegment = 1.0f / SectionCount;
                float segmentProgress = (int) (timeProgress / percentOfProgressPerSegment) * percentOfProgressPerSegment;
                return TileActionOffset + TileActionDuration * segmentProgress;
            }
            else
                return actualDelay;
	    }
    }
}
