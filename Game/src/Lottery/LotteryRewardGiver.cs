/*
 * Runs the lottery wheel. At start it builds every wheel setup from the random-rewards table and
 * restores the current setup from the id kept in online save data, falling back to the first setup
 * when that id is unknown. The overridden base hooks send the spin as an RPC, then parse the reply
 * into a reward plus the server's choice of next setup. They add the reward through the reward
 * facade and report it to tracking as income. The fast-access members read and write this class's
 * fields by numeric token and forward other levels to the base class.
 */
using Game.DataTables;
using Game.Items.AdTokens;
using Game.Lottery.Data;
using Game.Online;
using Game.Rewards;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Lottery
{
  [Component("Lottery/LotteryRewardGiver", false)]
  public class LotteryRewardGiver : PricedRewardGiver<LotteryToken, QuantifiedReward>, IFastAccess
  {
    private RewardFacade rewardFacade;
    private OnlineOnlyComponent onlineOnly;
    private ConfigDataTable configDataTable;
    private IReadOnlyDictionary<LotterySetupId, LotterySetup> setups;
    private LotterySetup currentSetup;
    private static Dictionary<FastTokenKey, int> __FastAccessMap;

    /// <summary>
    /// Assigning also writes the setup's id into save data, so the choice persists; the value must
    /// be non-null because its id is read.
    /// </summary>
    public LotterySetup CurrentSetup
    {
      get => this.currentSetup;
      private set
      {
        this.currentSetup = value;
        this.CurrentSetupId = value.Id.Id;
      }
    }

    /// <summary>
    /// Backed by the LottoCategory field of the online save data, so it can only be used once
    /// OnStart has fetched the online component.
    /// </summary>
    private string CurrentSetupId
    {
      get => this.onlineOnly.SaveData.RandomRewards.LottoCategory;
      set => this.onlineOnly.SaveData.RandomRewards.LottoCategory = value;
    }

    public override void OnStart()
    {
      base.OnStart();
      this.rewardFacade = this.World.GetGlobalComponent<RewardFacade>();
      this.onlineOnly = this.World.GetGlobalComponent<OnlineOnlyComponent>();
      this.configDataTable = this.World.GetGlobalComponent<ConfigDataTable>();
      RandomRewardsDataTable randomRewardsDataTable = this.World.GetGlobalComponent<RandomRewardsDataTable>();
      this.setups = new LotterySetupBuilder(randomRewardsDataTable.LotteryWheelData, this.rewardFacade).CreateSetups();
      // The string is matched against the existing key instances first, because keys compare by
      // reference and a freshly built id would never be found.
      LotterySetupId id = this.TryGetSetupId(this.CurrentSetupId);
      // If the table yields no valid setups, the fallback's First call throws.
      this.CurrentSetup = this.TryGetSetup(id) ?? this.DefaultSetup();
    }

    /// <summary>
    /// Linear scan over the keys; a null or unknown string matches nothing and returns null.
    /// </summary>
    private LotterySetupId TryGetSetupId(string id) => System.Linq.Enumerable.FirstOrDefault<LotterySetupId>(this.setups.Keys, x => x.Id == id);

    private LotterySetup TryGetSetup(LotterySetupId setupId)
    {
      LotterySetup lotterySetup = null;
      if (setupId != null)
        this.setups.TryGetValue(setupId, out lotterySetup);
      return lotterySetup;
    }

    /// <summary>
    /// Takes whichever setup the dictionary enumerates first.
    /// </summary>
    private LotterySetup DefaultSetup() => System.Linq.Enumerable.First<LotterySetup>(this.setups.Values);

    protected override System.Threading.Tasks.Task<NetworkMessage> SendUseTokenMessage() => TypedNetworkMessage<object>.SendRPC(ENetworkMessageType.SPIN_THE_WHEEL, 0, 0);

    /// <summary>
    /// The required level is cast to uint, so a negative configured value becomes huge and never
    /// passes. With a required level of 5, a count of 4 gives false and 5 gives true.
    /// </summary>
    public bool IsAvailable(int levelsCompleted) => (uint) this.configDataTable.Config.LotteryWheelRequiredLevel <= levelsCompleted;

    /// <summary>
    /// A reply that is not a JSON message yields null and leaves the current setup unchanged. A
    /// missing or unknown next_setup falls back to the default setup.
    /// </summary>
    protected override QuantifiedReward ParseReward(NetworkMessage message)
    {
      QuantifiedReward quantifiedReward = null;
      if (message is MessageJsonParam messageJsonParam)
      {
        Newtonsoft.Json.Linq.JToken jtoken = messageJsonParam.Value;
        string rewardId = (string) jtoken["reward"];
        IReward reward = this.rewardFacade.Parse(rewardId);
        int amount = (int) jtoken["amount"];
        quantifiedReward = new QuantifiedReward(reward, amount, false);
        string setupId = (string) jtoken["next_setup"];
        LotterySetupId nextSetupId = this.TryGetSetupId(setupId);
        // The next setup is switched, and persisted through the setter, during parsing itself.
        this.CurrentSetup = this.TryGetSetup(nextSetupId) ?? this.DefaultSetup();
      }
      return quantifiedReward;
    }

    protected override bool AddReward(QuantifiedReward reward) => this.rewardFacade.Add(reward);

    protected override void TrackReward(QuantifiedReward reward)
    {
      CurrencyItemIncomeArgs eventArgs = new CurrencyItemIncomeArgs()
      {
        item_name01 = TrackingHelperFunctions.GetItemName(reward.Reward.Id),
        item_amount01 = reward.Amount,
        progress_index = TrackingHelperFunctions.GetPlayerProgress()
      };
      // Wheel rewards are tracked with the ad-reward income source and criteria, at step 0.
      eventArgs.income_source = GameTrackingComponent.IncomeSource.AD_REWARD;
      eventArgs.income_criteria = GameTrackingComponent.IncomeCriteria.AD_REWARD_CLAIMED;
      eventArgs.income_step = 0;
      this.World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(eventArgs);
    }

    /// <summary>
    /// A nonzero level forwards to the base class's handler with the level reduced by one. Tokens 1
    /// to 7 match the map built in ffb. Token 5 writes the field directly without touching save
    /// data, while token 6 goes through the setter, which also persists the id.
    /// </summary>
    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      if (level != 0)
        this.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
      else
        switch (token)
        {
          case 1:
            this.rewardFacade = (RewardFacade) value;
            break;
          case 2:
            this.onlineOnly = (OnlineOnlyComponent) value;
            break;
          case 3:
            this.configDataTable = (ConfigDataTable) value;
            break;
          case 4:
            this.setups = (IReadOnlyDictionary<LotterySetupId, LotterySetup>) value;
            break;
          case 5:
            this.currentSetup = (LotterySetup) value;
            break;
          case 6:
            this.CurrentSetup = (LotterySetup) value;
            break;
          case 7:
            this.CurrentSetupId = (string) value;
            break;
          default:
            throw new FastAccessException(token);
        }
    }

    /// <summary>
    /// Mirrors the write tokens; token 7 reads the id straight from save data.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level)
    {
      if (level != 0)
        return this.__n7e112281d370f3d69a0cd4d1(token, level - 1);
      switch (token)
      {
        case 1:
          return (object) this.rewardFacade;
        case 2:
          return (object) this.onlineOnly;
        case 3:
          return (object) this.configDataTable;
        case 4:
          return (object) this.setups;
        case 5:
          return (object) this.currentSetup;
        case 6:
          return (object) this.CurrentSetup;
        case 7:
          return (object) this.CurrentSetupId;
        default:
          throw new FastAccessException(token);
      }
    }

    /// <summary>
    /// Lazily builds the name-to-token map under a type-wide lock. A known key returns its token
    /// with the level placed in the bits from 24 upward: "setups" at level 2 gives 4 | (2 &lt;&lt;
    /// 24) = 33554436. Unknown keys go to the base class with the level raised by one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    protected new static int ffb(FastTokenKey fastTokenKey, int level)
    {
      if (LotteryRewardGiver.__FastAccessMap == null)
        LotteryRewardGiver.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(7)
        {
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "rewardFacade"),
            1
          },
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "onlineOnly"),
            2
          },
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "configDataTable"),
            3
          },
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "setups"),
            4
          },
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "currentSetup"),
            5
          },
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "CurrentSetup"),
            6
          },
          {
            new FastTokenKey("[Game.dll]Game.Lottery.LotteryRewardGiver", "CurrentSetupId"),
            7
          }
        };
      return LotteryRewardGiver.__FastAccessMap.TryGetValue(fastTokenKey, out int ffbToken) ? ffbToken | (level << 24) : PricedRewardGiver<LotteryToken, QuantifiedReward>.etw(fastTokenKey, level + 1);
    }
  }
}
