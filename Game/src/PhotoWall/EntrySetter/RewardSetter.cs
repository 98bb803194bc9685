/*
 * Prepares one photo wall entry by handing it to a setter chosen by reward kind. Setup parses the
 * reward from the entry's image name, then builds a character, bundle or texture setter and runs
 * it. Each built setter gets a copy of the collection, index, claim state or bitmap store it needs
 * from this object. Setup keeps nothing between calls, so each call parses and builds afresh.
 */
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;

namespace Game.PhotoWall.EntrySetter
{
    public class RewardSetter : IEntrySetter
    {
        public Collection Collection { get; set; }
        public PhotoWallEntry Entry { get; set; }
        public int Index { get; set; }
        public GameObject EntryGameObject { get; set; }
        public bool IsClaimed { get; set; }
        /// <summary>
        /// Shared store that the texture setter fills by entry index; it must be non-null whenever
        /// a texture setter is chosen.
        /// </summary>
        public Dictionary<int, BitmapData> BitmapDatas { get; set; }

        public void Setup()
        {
            var entrySetter = CreateEntrySetter();
            entrySetter.Setup();
        }

        /// <summary>
        /// Character data takes precedence, then the bundle id; anything else needs a mat_reward
        /// material with a DiffuseTex parameter.
        /// </summary>
        IEntrySetter CreateEntrySetter()
        {
            var reward = CreateReward();

            if (reward is CharacterData characterData)
            {
                return CreateCharacterSetter(characterData);
            }
            else if (reward.Id == BundleSetter.Id)
            {
                return CreateBundleSetter();
            }
            else
            {
                var material = EntryGameObject.GetColladaMaterial("mat_reward");
                // With no mat_reward material both lookups yield null, so the exception below is
                // thrown.
                var diffuseParameter = material?.GetParameter("DiffuseTex");
                if (diffuseParameter != null)
                    return CreateTextureSetter(reward, diffuseParameter, material?.GetParameter("Opacity"));
                else
                    throw new System.NotImplementedException($"Cannot create setter for {EntryGameObject} : {reward}");
            }
        }

        IReward CreateReward()
        {
            var rewardFacade = GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();
            // The reward is parsed from the entry's image name, so that name must be one
            // RewardFacade can parse.
            var reward = rewardFacade.Parse(Entry.Reward.ImageData.ImageName);
            return reward;
        }

        /// <summary>
        /// Collection and Index let the character load be cancelled when this entry unloads.
        /// </summary>
        CharacterSetter CreateCharacterSetter(CharacterData characterData) => new CharacterSetter
        {
            Collection = Collection,
            Index = Index,
            EntryGameObject = EntryGameObject,
            IsClaimed = IsClaimed,
            CharacterData = characterData,
        };

        /// <summary>
        /// Bundles get no index or collection, only the object, chest node name and claim state.
        /// </summary>
        BundleSetter CreateBundleSetter() => new BundleSetter
        {
            EntryGameObject = EntryGameObject,
            ParentNodeName = "reward_chest_node",
            IsClaimed = IsClaimed,
        };

        /// <summary>
        /// A null opacity parameter is allowed; the texture setter then leaves opacity unset.
        /// </summary>
        TextureSetter CreateTextureSetter(IReward reward, IMaterialParameter diffuseParameter, IMaterialParameter opacityParameter) => new TextureSetter
        {
            Index = Index,
            Reward = reward,
            DiffuseParameter = diffuseParameter,
            OpacityParameter = opacityParameter,
            BitmapDatas = BitmapDatas,
        };
    }
}
