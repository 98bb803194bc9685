/*
 * When a skill cluster activates, writes ReplaceVfxTemplateName onto every non-null tile in the
 * cluster. Nothing happens if the name, the cluster or its tile collection is null.
 */
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/ClusterReplaceVfxHandler")]
	public class ClusterReplaceVfxHandler : Decorator
	{
		public string ReplaceVfxTemplateName { get; set; } = string.Empty;

        public override void OnSkillClusterActivated(Cluster cluster)
        {
            UpdateClusterReplaceVfx(cluster);
        }

        private void UpdateClusterReplaceVfx(Cluster cluster)
        {
            // Only null skips the update; an empty name passes this check and is still written to
            // each tile.
            if (ReplaceVfxTemplateName == null || cluster == null || cluster.TilesInCluster == null)
                return;

            foreach (var tile in cluster.TilesInCluster)
            {
                if(tile == null)
                    continue;
                tile.ReplaceVfxTemplateName = ReplaceVfxTemplateName;
            }
        }
    }
}
