/*
 * Base for character skills: it tracks charge score and drives the state machine Idle, Prepare,
 * Clusterize, Active, then Idle again. Prepare blocks input and may freeze the board, and
 * PrepareSkill must end by calling Prepared to reach Clusterize. OnUpdate then polls the
 * Clusterizer for this skill's cluster and either activates it or finishes at once when the
 * cluster is empty. FinishSkill is subscribed to the EventManager's OnSkillOver in OnStart; it
 * releases the input block and the freeze and returns to Idle. AddScore fills the charge up to
 * SkillCharge.NumTilesToChargeSkill, and CanActivate needs a full charge, unblocked input and at
 * least one available tile.
 */
using Ixtarex.Engine;
using Game.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Scripts.TapLogic;
using Game.CharacterSkills;
using Ixtarex.VSS;
using Game.Scripts.Events;
using Game.Scripts.Conditions;
using Game.Utils;

namespace Game.Scripts.CharacterSkills
{
    public abstract class CharacterSkill : CharacterSkillBase
    {
        private const string kConfigCategory = "Config";

        [Category(kConfigCategory)]
        public List<List<string>> FlyerTemplateName { get; set; }

        [Category(kConfigCategory)]
        public Time FlyDuration { get; set; } = Time.FromSeconds(1);

        [Category(kConfigCategory)]
        public Vector3 FlyerStartWorldPositionOffset { get; set; } = Vector3.Zero;

        [Category(kConfigCategory)]
        public string SkillParticleTemplateName { get; set; }

        //Time in which the action starts on each individual tile
        [Category(kConfigCategory)]
        public Time TileActionOffset { get; set; } = Time.Zero;

        //Time in which the action takes place on each individual tile
        [Category(kConfigCategory)]
        public Time TileActionDuration { get; set; } = Time.Zero;

        //Time in which the first tile starts the end action
        [Category(kConfigCategory)]
        public Time AreaActionOffset { get; set; } = Time.Zero;

        [Category(kConfigCategory)]
        public SkillDirection Direction { get; set; }

        [Category(kConfigCategory)]
        public BoardEffects.BoardWaveEffect BoardWaveEffect { get; set; } = null;

        [Category(kConfigCategory)]
        public float ExplosionForceMultiplier { get; set; } = 0;

        [Category(kConfigCategory)]
        public ActionDelayCalculator.TileLimit TileLimitType { get; set; } = ActionDelayCalculator.TileLimit.SafeArea;

        /// <summary>
        /// Setting goes through NotifySet, so listeners are told when the charge changes.
        /// </summary>
        public int SkillScore
        {
            get
            {
                return skillScore;
            }
            private set
            {
                NotifySet(ref skillScore, value, nameof(SkillScore));
            }
        }
        /// <summary>
        /// Score saved by OverCharge and written back into SkillScore when FinishSkill runs.
        /// </summary>
        public int OverchargedSkillScore{ get; private set; } = 0;

        private Pint skillScore = 0;

        protected abstract bool FreezeBoard { get; }
        public abstract void SetData(DataTables.Skills.SkillData data);
        protected abstract IEnumerable<Tile> CollectAvailableTiles();

        public CharacterSkillState State
        {
            get => state;
        
            private set
            {
                NotifySet(ref state, value, nameof(State));
            }
        }

        protected GameLogic GameLogic { get; private set; }
        protected Level Level { get; private set; }
        protected SkillCharge SkillCharge { get; private set; }
        /// <summary>
        /// Unfulfilled goals: the victory conditions plus the board tile conditions that are
        /// currently on stage.
        /// </summary>
        protected IEnumerable<Condition> ActiveConditions
        {
            get
            {
                return GameLogic.VictoryCondition.Conditions.Concat(Level.BoardTileConditions.Where(tc => tc.IsOnStage)).Where(c => !c.Fulfilled);
            }
        }

        private CharacterSkillState state = CharacterSkillState.Idle;

        //PRESKILL ACTIVATIONS

        public void Prepare()
        {
            // Only an idle skill can start, so repeated calls while a skill is running do nothing.
            if (State == CharacterSkillState.Idle)
            {
                // The block scope is held until FinishSkill disposes it.
                inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput(nameof(CharacterSkill));

                if (FreezeBoard)
                {
                    Level.FreezeBoard();
                }

                State = CharacterSkillState.Prepare;
                // Overrides may delay the rest of preparation, but they must call Prepared or the
                // skill never reaches Clusterize.
                PrepareSkill();
            }
        }

        protected virtual void PrepareSkill()
        {
            Prepared();
        }

        protected void Prepared()
        {
            // The guard makes Prepared do nothing unless the skill is still in Prepare.
            if (State == CharacterSkillState.Prepare)
                State = CharacterSkillState.Clusterize;
        }

        //SKILL ACTIVATION

        public override void ActivateSkill(Cluster cluster)
        {
            // Using the skill spends its whole charge.
            SkillScore = 0;
            PerformSkill(cluster);

            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("m_skill");

            World.GetGlobalComponent<EventManager>().OnSkillActivated?.Invoke(cluster);

            new SkillTileCollector(cluster).CollectCluster();

            Game.Online.TypedNetworkMessage<object>.Send(Game.Online.ENetworkMessageType.ACTIVATE_SKILL, 0);
        }

        protected virtual void PerformSkill(Cluster cluster)
        {

        }

        //ACTIVE ACTIVATIONS

        //System messages

        public sealed override void OnStart()
        {
            // These are cached before OnSkillStart, so subclasses can use them from that hook
            // onward.
            GameLogic = World.GetGlobalComponent<GameLogic>();
            Level = World.GetGlobalComponent<Level>();
            SkillCharge = World.GetGlobalComponent<SkillCharge>();

            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnSkillOver += FinishSkill;

            OnSkillStart();
        }

        public sealed override void OnStop()
        {
            OnSkillStop();

            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            // Unsubscribing stops a stopped skill from reacting to later OnSkillOver events.
            eventManager.OnSkillOver -= FinishSkill;
        }

        protected virtual void OnSkillStart()
        {
        
        }

        protected virtual void OnSkillStop()
        {
        
        }

        public sealed override void OnUpdate()
        {
            // Polled every frame until the Clusterizer has an entry for this skill.
            if (State == CharacterSkillState.Clusterize)
            {
                Clusterizer clusterizer = World.GetGlobalComponent<Clusterizer>();
                Cluster cluster;

                if (clusterizer.SkillClusters.TryGetValue(this, out cluster))
                {
                    // Set before ActivateSkill or FinishSkill so that FinishSkill's Active guard
                    // passes and input and the board are released.
                    State = CharacterSkillState.Active;

                    if (cluster.Any())
                    {
                        ActivateSkill(cluster);
                    }
                    else
                    {
                        FinishSkill();
                    }
                }
            }

            OnUpdateSkill();
        }

        protected virtual void OnUpdateSkill()
        {
        
        }

        protected void FinishSkill()
        {
            // Only an active skill releases input and the board; the sound and score lines below
            // run on every call.
            if (State == CharacterSkillState.Active)
            {
                inputBlock.Dispose();
                inputBlock = null;

                if (FreezeBoard)
                {
                    Level.UnfreezeBoard();
                }

                State = CharacterSkillState.Idle;
            }
            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("m_skill_stop");

            // Example: OverCharge at score 3 saves 3, so SkillScore returns to 3 after the skill
            // and the saved value resets to 0.
            SkillScore = OverchargedSkillScore;
            OverchargedSkillScore = 0;
        }

        private InputBlockScope inputBlock = null;

        //CHARACTER SKILL CHARGE FUNCTIONS

        public void AddScore(int amount)
        {
            // A fully charged skill ignores further points.
            if (HasEnoughSkillPoints())
                return;

            // Example: threshold 10, score 7, amount 5 is clamped to 3, giving 10; negative
            // amounts become 0.
            amount = GameMath.Clamp(amount, 0, SkillCharge.NumTilesToChargeSkill - SkillScore);

            SkillScore = Math.Min(SkillScore + amount, SkillCharge.NumTilesToChargeSkill);

            // The earlier return means tracking fires only on the call that completes the charge.
            if (HasEnoughSkillPoints())
            {
                World.GetGlobalComponent<Tracking.OneLinerTracking>()?.OnSkillCharged(this);
            }
        }

        /// <summary>
        /// Example: score 4, threshold 10, OverCharge(10) saves 4 and fills the charge to 10.
        /// </summary>
        public void OverCharge(int numTilesToChargeSkill)
        {
            OverchargedSkillScore = SkillScore;
            AddScore(numTilesToChargeSkill);
        }

        public override bool CanActivate()
        {
            return HasEnoughSkillPoints() && !World.GetGlobalComponent<InputHandler>().InputBlocked && HasEffect();
        }

        public bool HasEnoughSkillPoints()
        {
            return SkillCharge.NumTilesToChargeSkill <= SkillScore;
        }

        /// <summary>
        /// Enumerates the subclass's available tiles on each call.
        /// </summary>
        public bool HasEffect() => CollectAvailableTiles().Any();

        public enum CharacterSkillState
        {
            Idle,
            Prepare,
            Clusterize,
            Active
        }
    }
}
