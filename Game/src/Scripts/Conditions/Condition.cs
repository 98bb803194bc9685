/*
 * Tracks level goals as conditions: each Condition subclass counts Progress toward a TargetAmount
 * and flips Fulfilled when nothing remains, raising ConditionChanged only on that flip or when
 * forced. ConditionHandler gathers every Condition component on its game object at start, plus any
 * child condition added later, and listens to their changes. It combines the active ones by Any or
 * All and raises ConditionFulfilled or ConditionFailed only when the combined result changes.
 * MoveCounterCondition takes its progress from the game's move counter, and
 * TileCollectionCondition counts collected tiles as their flight animations end.
 */
#pragma warning disable 108


namespace Game.Scripts.Conditions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Ixtarex.VSS;
    using Ixtarex.Templates;
    using Ixtarex.Engine;

    /// <summary>
    /// Base for a countable goal; subclasses move Progress and TargetAmount and then call
    /// CheckFulfilledChange to publish the result.
    /// </summary>
    public abstract class Condition : Ixtarex.Engine.Component
    {
        public event Action ConditionChanged;

        public bool Fulfilled
        {
            get
            {
                return fullFilled; 
            }
            private set
            {
                base.NotifySet(ref fullFilled, value, "Fulfilled");
            }
        }

        public int Progress
        {
            get
            {
                return progress.Get(); 
            }
            // Writes are dropped while Fulfilled is true, so progress stays frozen until a later
            // CheckFulfilledChange clears Fulfilled.
            protected set
            {
                if (!Fulfilled)
                {
                    base.NotifySet(ref progress, (Pint)value, "Progress");
                }
            }
        }

        [Category(kConfigCategory)]
        public int TargetAmount
        {
            get
            {
                return targetAmount.Get(); 
            }
            set
            {
                base.NotifySet(ref targetAmount, (Pint)value, "TargetAmount");
            }
        }

        /// <summary>
        /// Can go negative when progress passes the target; callers treat any value of zero or
        /// below as done.
        /// </summary>
        public int GetRemaining()
        {
            return TargetAmount - Progress;
        }

        /// <summary>
        /// Raises ConditionChanged even when already fulfilled. Fulfilled stays true only until a
        /// later CheckFulfilledChange finds work remaining, which sets it back to false.
        /// </summary>
        internal void ForceFulfill()
        {
            Fulfilled = true;

            ConditionChanged?.Invoke();
        }

        /// <summary>
        /// Returns the current state, not whether it changed, so callers that test the result also
        /// see true on later calls while the condition stays fulfilled. Example: target 10,
        /// progress 10 gives remaining 0, so Fulfilled becomes true and listeners hear of it once.
        /// </summary>
        protected bool CheckFulfilledChange()
        {
            bool isFulfilled = GetRemaining() <= 0;

            if (Fulfilled != isFulfilled)
            {
                Fulfilled = isFulfilled;

                ConditionChanged?.Invoke();
            }

            return Fulfilled;
        }

        private bool fullFilled = false;

        private Pint progress = (Pint)0;

        private Pint targetAmount = (Pint)0;

        protected const string kConfigCategory = "Config";
    }
}
namespace Game.Scripts.Conditions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Ixtarex.VSS;
    using Ixtarex.Templates;
    using Ixtarex.Engine;

    /// <summary>
    /// Combines the condition components of one game object into a single pass/fail result for the
    /// level.
    /// </summary>
    public class ConditionHandler : Ixtarex.Engine.Component
    {

        public override void OnDeactivate()
        {
            base.GameObject.AnyChildComponentAdded -= ChildComponentAdded;

            // Null-conditional because deactivation may come before OnStart has built the list.
            conditions?.ForEach((x) => x.ConditionChanged -= ConditionChanged);
        }

        public override void OnStart()
        {
            // Subscribes before collecting, and ChildComponentAdded writes into the list, so both
            // depend on OnStart running.
            base.GameObject.AnyChildComponentAdded += ChildComponentAdded;

            conditions = CollectConditions().ToList();
            conditions.ForEach(ConditionAdded);
        }

        /// <summary>
        /// Sums over active tile conditions only; one whose tile type does not match the tag adds
        /// 0. Flight animations still in progress are not subtracted here.
        /// </summary>
        public int RemainingNumberOfTilesNeeded(string tagName)
        {
            int remainingCount = 0;
            foreach (var tileCondition in TileConditions.Where(c => c.Active))
            {
                remainingCount += tileCondition.RemainingNumberOfTilesNeeded(tagName);
            }

            return remainingCount;
        }

        [Ixtarex.Engine.UI.Diagnostics.Debug("Level")]
        public static void FailLevel()
        {
            // Forcing the fail condition raises its ConditionChanged, which drives whatever
            // listens to it.
            var gameLogic = Ixtarex.Engine.GameApplication.Instance.World.GetGlobalComponent<GameLogic>();
            if (gameLogic != null)
            {
                gameLogic.FailCondition.ForceFulfill();
            }
        }

        public MatchConditionType MatchCondition { get; set; }

        public IEnumerable<Condition> Conditions
        {
            get
            {
                // Before OnStart this is a fresh query over the components; after it, the cached
                // list that also holds later-added conditions.
                return conditions ?? CollectConditions();
            }
        }

        public List<TileCollectionCondition> TileConditions
        {
            get
            {
                return Conditions.OfType<TileCollectionCondition>().ToList();
            }
        }


        public virtual bool Fulfilled
        {
            get
            {
                return fulfilled;
            }
        }

        public event System.Action ConditionFulfilled;

        public event System.Action ConditionFailed;

        private IEnumerable<Condition> CollectConditions()
        {
            // Includes every component on the game object that derives from Condition, active or
            // not; activity is checked each time results are combined.
            return base.GameObject.AllComponents.OfType<Condition>();
        }

        private void ChildComponentAdded(object sender, ComponentListItemArgs e)
        {
            if (e.Component is Condition c)
            {
                conditions.Add(c);
                ConditionAdded(e.Component as Condition);
            }
        }


        private void ConditionAdded(Condition condition)
        {
            condition.ConditionChanged += ConditionChanged;
        }

        private void ConditionChanged()
        {
            // Only active conditions count. With All, an empty active set counts as fulfilled;
            // with Any, it does not.
            bool newFulfilled = MatchCondition == MatchConditionType.All ? conditions.Where(c => c.Active).All(c => c.Fulfilled) : conditions.Where(c => c.Active).Any(c => c.Fulfilled);

            // Events fire only on a transition, so repeated changes that keep the same result stay
            // silent.
            if (!fulfilled & newFulfilled)
            {
                fulfilled = true;
                ConditionFulfilled?.Invoke();
            }
            else if (fulfilled && !newFulfilled)
            {
                fulfilled = false;
                ConditionFailed?.Invoke();
            }
        }

        [Ixtarex.Util.Verb]
        public void ForceFulfill()
        {
            // Forces active conditions one by one until the handler's own state turns true. With
            // Any, the first forced condition usually ends the loop; with All, every active
            // condition is forced.
            if (!fulfilled)
            {
                foreach (var condition in conditions.Where(c => c.Active))
                {
                    condition.ForceFulfill();

                    if (fulfilled)
                    {
                        break;
                    }
                }
            }
        }

        public enum MatchConditionType
        {
            Any,
            All
        }

        private List<Condition> conditions;

        private bool fulfilled = false;
    }
}
namespace Game.Scripts.Conditions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Ixtarex.VSS;
    using Ixtarex.Templates;
    using Ixtarex.Engine;

    [Ixtarex.Engine.Component("Scripts/Conditions/MoveCounterCondition")]
    public class MoveCounterCondition : Condition
    {
        public int MovePurchaseCounter { get; private set; } = 0;

        public override void OnStart()
        {
            var eventManager = base.World.GetGlobalComponent<Scripts.Events.EventManager>();
            // Delegate.Remove in OnStop matches this handler by target and method, so removing a
            // newly built delegate undoes this subscription.
            eventManager.OnMoved = (System.Action<Tile>)System.Delegate.Combine(eventManager.OnMoved, new System.Action<Tile>(OnMoved));
            base.PropertyChanged += MoveCounterCondition_PropertyChanged;
        }

        public override void OnStop()
        {
            var eventManager = base.World.GetGlobalComponent<Scripts.Events.EventManager>();
            eventManager.OnMoved = (System.Action<Tile>)System.Delegate.Remove(eventManager.OnMoved, new System.Action<Tile>(OnMoved));
            base.PropertyChanged -= MoveCounterCondition_PropertyChanged;
        }

        /// <summary>
        /// Amounts of zero or less are ignored entirely, so neither the purchase counter nor the
        /// event changes.
        /// </summary>
        public void PurchaseMoves(int amount)
        {
            if (amount > 0)
            {
                ++MovePurchaseCounter;
                AddMoves(amount);
                base.World.GetGlobalComponent<Events.EventManager>().OnMovesPurchased?.Invoke();
            }
        }

        /// <summary>
        /// Raising the target can clear a fulfilled state. Example: target 20 with 20 moves made is
        /// fulfilled; adding 5 makes remaining 5, so Fulfilled turns false and ConditionChanged
        /// fires.
        /// </summary>
        public void AddMoves(int amount)
        {
            TargetAmount += amount;
            CheckFulfilledChange();
        }

        private void OnMoved(Tile tile)
        {
            // Copies the global move count rather than adding to it, so progress always mirrors
            // the game's counter; the write is ignored while fulfilled.
            Progress = (int)base.World.GetGlobalComponent<GameLogic>().MoveCounter;
            CheckFulfilledChange();
        }

        private void MoveCounterCondition_PropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
        {
            // Turns a change of the move limit into the move-counter event, which covers both
            // purchases and plain additions.
            if (propertyName.Equals("TargetAmount"))
            {
                base.World.GetGlobalComponent<Events.EventManager>().OnMoveCounterChanged?.Invoke();
            }
        }
    }
}
namespace Game.Scripts.Conditions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Ixtarex.VSS;
    using Ixtarex.Templates;
    using Ixtarex.Engine;
    using Scripts.Events;
    using Game.DataTables;

    /// <summary>
    /// Counts collected tiles of one type; with IsGetThemAll the target is taken from the level's
    /// collectables instead of configuration.
    /// </summary>
    [Ixtarex.Engine.Component("Scripts/Conditions/TileCollectionCondition")]
    public class TileCollectionCondition : Scripts.Conditions.Condition
    {
        [Category(Scripts.Conditions.Condition.kConfigCategory)]
        public string OnCollectAudioAction { get; set; }

        [Category(Scripts.Conditions.Condition.kConfigCategory)]
        [Ixtarex.Util.Choice("Tags")]
        public string TileTypeToCollect
        {
            get
            {
                return this.tileTypeToCollect;
            }
            set
            {
                base.NotifySet(ref this.tileTypeToCollect, value, "TileTypeToCollect");
            }
        }

        [Category(Scripts.Conditions.Condition.kConfigCategory)]
        public List<string> SubTileTypeToCollect { get; set; }

        [Category(Scripts.Conditions.Condition.kConfigCategory)]
        public bool IsGetThemAll
        {
            get
            {
                return this.isGetThemAll;
            }
            set
            {
                base.NotifySet(ref this.isGetThemAll, value, "IsGetThemAll");
            }
        }

        [Category(Scripts.Conditions.Condition.kConfigCategory)]
        public GameObject FlyerTarget { get; set; }

        private Dictionary<string, string> Tags
        {
            get => base.World.GetGlobalComponent<ItemDataTable>().TagsDict;
        }

        private Dictionary<string, TileCollectionTags> tileCollectionTags
        {
            get => base.World.GetGlobalComponent<TileConnectionDataTable>().TileCollectionTags;
        }

        private Level Level
        {
            get => base.World.GetGlobalComponent<Level>();
        }

        /// <summary>
        /// True while at least one matching tile's collection animation has started and not yet
        /// completed.
        /// </summary>
        public bool AnyFlyerInMovement
        {
            get => flyersNum > 0;
        }

        /// <summary>
        /// While false, animation start and completion events are ignored, so neither progress nor
        /// flyer counts move.
        /// </summary>
        public bool IsOnStage { get; internal set; } = true;

        public event System.Action<string> TileConditionFulfilled;

        private string tileTypeToCollect;

        public override void OnStart()
        {
            var eventManager = base.World.GetGlobalComponent<Scripts.Events.EventManager>();
            eventManager.OnTileCollectionAnimationStarted = (System.Action<string>)System.Delegate.Combine(eventManager.OnTileCollectionAnimationStarted, new System.Action<string>(OnTileCollectionAnimationStarted));
            eventManager.OnTileCollectionAnimationComplete = (System.Action<string>)System.Delegate.Combine(eventManager.OnTileCollectionAnimationComplete, new System.Action<string>(OnTileCollectionAnimationComplete));

            // Read once here, so setting IsGetThemAll after start does not subscribe to level
            // loading.
            if (isGetThemAll)
            {
                this.Level.OnLevelLoaded += OnLevelLoaded;
            }
        }

        public override void OnStop()
        {
            var eventManager = base.World.GetGlobalComponent<Scripts.Events.EventManager>();
            eventManager.OnTileCollectionAnimationComplete = (System.Action<string>)System.Delegate.Remove(eventManager.OnTileCollectionAnimationComplete, new System.Action<string>(OnTileCollectionAnimationComplete));
            eventManager.OnTileCollectionAnimationStarted = (System.Action<string>)System.Delegate.Remove(eventManager.OnTileCollectionAnimationStarted, new System.Action<string>(OnTileCollectionAnimationStarted));

            if (isGetThemAll)
            {
                this.Level.OnLevelLoaded -= OnLevelLoaded;
                // Delegate.Remove leaves the list unchanged when this handler was never added, as
                // happens if the level never loaded.
                eventManager.OnCollectValueChanged = (System.Action<string, int>)System.Delegate.Remove(eventManager.OnCollectValueChanged, new System.Action<string, int>(OnCollectValueChanged));
            }
        }

        /// <summary>
        /// Returns 0 for tags this condition does not collect. With flyersIncluded, tiles already
        /// in flight are subtracted. Example: remaining 5 with 2 in flight gives 3.
        /// </summary>
        public int RemainingNumberOfTilesNeeded(string tagName, bool flyersIncluded = false)
        {
            if (!IsMatchingTileTypeToCollect(tagName))
            {
                return 0;
            }

            var remaining = GetRemaining();
            if (flyersIncluded)
            {
                remaining -= flyersNum;
            }

            return remaining;
        }

        /// <summary>
        /// Decrements the flyer count for any matching tag, and then counts progress only while
        /// tiles are still needed, so extra tiles beyond the target add nothing.
        /// </summary>
        private void OnTileCollectionAnimationComplete(string tileTag)
        {
            if (!IsOnStage)
                return;
            if (IsMatchingTileTypeToCollect(tileTag))
            {
                flyersNum--;
            }

            if (RemainingNumberOfTilesNeeded(tileTag) < 1)
                return;
            Progress++;
            var audioGlobalActor = base.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();
            if (ShouldPlayCollectSound(tileTag))
            {
                audioGlobalActor?.StartAction("sfx_ui_tic_collect");
            }

            // Because the result is the current state, this fires on the completion that reaches
            // the target; later completions return earlier as nothing remains.
            if(CheckFulfilledChange())
            {
                TileConditionFulfilled?.Invoke(TileTypeToCollect);
                audioGlobalActor?.StartAction("sfx_ui_collection_complete");
            }
        }

        /// <summary>
        /// Matches the configured type exactly, or any tag listed in the tile-collection group
        /// keyed by that type; an unknown key matches nothing more.
        /// </summary>
        private bool IsMatchingTileTypeToCollect(string tagName)
        {
            if (tagName == TileTypeToCollect)
                return true;

            this.tileCollectionTags.TryGetValue(TileTypeToCollect, out TileCollectionTags tileCollectionTag);
            return tileCollectionTag != null && tileCollectionTag.Tags.Contains(tagName);
        }

        private void OnTileCollectionAnimationStarted(string tileTag)
        {
            // Only counts a flyer while the goal still needs tiles, so animations started after
            // fulfilment are not tracked.
            if (IsOnStage && RemainingNumberOfTilesNeeded(tileTag) > 0)
            {
                flyersNum++;
            }
        }

        private bool ShouldPlayCollectSound(string tileTag)
        {
            if (tileTag.Equals("GoalAreaItemBeachball") || tileTag.Equals("GoalAreaItemShipInBottle"))
                return false;

            return true;
        }

        /// <summary>
        /// Sets the target to the total collect value of matching collectables. Example: three
        /// matching items worth 1, 1 and 2 give a target of 4.
        /// </summary>
        private void OnLevelLoaded()
        {
            IEnumerable<ICollectable> allCollectables = Level.AllCollectable;
            IEnumerable<ICollectable> targetCollectables = allCollectables.Where(collectable => IsTargetTag(collectable.Tag));
            TargetAmount = targetCollectables.Sum(collectable => collectable.CollectValue);

            if (IsGetThemAll)
            {
                var eventManager = base.World.GetGlobalComponent<Scripts.Events.EventManager>();
                eventManager.OnCollectValueChanged = (System.Action<string, int>)System.Delegate.Combine(eventManager.OnCollectValueChanged, new System.Action<string, int>(OnCollectValueChanged));
            }
        }

        /// <summary>
        /// Moves the target by the reported difference for target tags. Example: target 4 and
        /// progress 3 with difference -1 gives target 3, so the condition becomes fulfilled.
        /// </summary>
        private void OnCollectValueChanged(string tagName, int difference)
        {
            if (IsTargetTag(tagName))
            {
                TargetAmount += difference;

                // Skipped once fulfilled, so a later rise in the target does not clear the
                // fulfilled state here.
                if (!Fulfilled && CheckFulfilledChange())
                {
                    TileConditionFulfilled?.Invoke(TileTypeToCollect);
                    base.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>()?.StartAction("sfx_ui_collection_complete");
                }
            }
        }

        /// <summary>
        /// Differs from IsMatchingTileTypeToCollect: it checks the SubTileTypeToCollect list rather
        /// than tag groups, and a null list matches only the main type.
        /// </summary>
        private bool IsTargetTag(string tagName)
        {
            return tagName == TileTypeToCollect || (SubTileTypeToCollect?.Contains(tagName)).GetValueOrDefault();
        }

        private bool isGetThemAll = false;
        /// <summary>
        /// Incremented in OnTileCollectionAnimationStarted and decremented on completion; read by
        /// AnyFlyerInMovement and the flyersIncluded option.
        /// </summary>
        private int flyersNum = 0;
    }
}
