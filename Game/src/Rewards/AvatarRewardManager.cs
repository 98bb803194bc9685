/*
 * Handles avatar rewards: an AvatarData reward is added to the global Inventory only when its save
 * data does not already list that avatar. Reward names are parsed into premium avatars from the
 * avatar data table.
 */
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.SaveData;
using Ixtarex.CaptainPlanet;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Rewards
{
    public class AvatarRewardManager : PermanentComponent<InventorySaveData>, IRewardManager
    {
        private Inventory Inventory => World.GetGlobalComponent<Inventory>();

        /// <summary>
        /// The amount is ignored, because an avatar is either owned or not.
        /// </summary>
        public bool Add(IReward reward, int amount = 1) => TryAddAvatar(reward);

        private bool TryAddAvatar(IReward reward)
        {
            if (reward is AvatarData avatarData)
            {
                bool haveAvatar = Inventory.SaveData.Items.TryGetValue(avatarData, out Pint count);
                if(!haveAvatar)
                {
                    ((IRewardManager)Inventory).Add(reward);
                }
                // Returns true also when the avatar is already owned, so a duplicate counts as
                // handled without adding a second copy.
                return true;
            }

            return false;
        }

        #region Item type parsing

        IReward IRewardManager.Parse(string rewardName) => Parse(rewardName);

        public static AvatarData Parse(string itemId)
        {
            AvatarDataTable table = GameApplication.Instance.World.GetGlobalComponent<AvatarDataTable>();
            return table.AvatarDatas.Find(a => a.Id == itemId && a.Type == AvatarType.Premium);
        }
        #endregion
    }
}
