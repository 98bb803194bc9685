/*
 * Decides whether a tile's replacement should follow the cluster's color. This holds for a
 * user-provided cluster whose first tile is a ball, or for a skill-provided cluster while the
 * current character's skill is a ColorClearSkill. For a null cluster both provider checks compare
 * null with an enum value and give false.
 */
using Game.Characters;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts.ChameleonBox
{
	public class ClusterDeterminant
	{
		private readonly Cluster cluster;
		
		public ClusterDeterminant(Cluster cluster) => this.cluster = cluster;

		public bool IsInColorSpecificCluster => IsInColorSpecificUserProvidedCluster || IsInColorSpecificSkillProvidedCluster;

		private bool IsInColorSpecificUserProvidedCluster => IsInUserProvidedCluster && IsInBallCluster;
		
		private bool IsInUserProvidedCluster => cluster?.ProviderType == ClusterProviderType.User;
		/// <summary>
		/// The null-coalescing default makes a null cluster count as not a ball cluster.
		/// </summary>
		private bool IsInBallCluster => cluster?.FirstTile.IsBall ?? false;

		private bool IsInColorSpecificSkillProvidedCluster => IsInSkillProvidedCluster && IsPlayingColorClearSkill;
		
		private bool IsInSkillProvidedCluster => cluster?.ProviderType == ClusterProviderType.Skill;
		private bool IsPlayingColorClearSkill => CurrentCharacterSkill is ColorClearSkill;
		/// <summary>
		/// The character and skill are read on every evaluation rather than stored, so the answer
		/// follows skill changes.
		/// </summary>
		private CharacterSkill CurrentCharacterSkill => CharacterManager.Character.Skill;
		private CharacterManager CharacterManager => World.GetGlobalComponent<CharacterManager>();
		
		private World World => GameApplication.Instance.World;
	}
}
