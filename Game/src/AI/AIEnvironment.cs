/*
 * Records training data while a level is played, from a human or from an agent, and can play an
 * agent's moves once the board settles. On start it opens a timestamped log, seeds the AI random
 * stream and subscribes to the victory, failure and human-move events; on stop it writes any
 * snapshots, unsubscribes and disposes the writers. Each update, when input is not blocked, no
 * flyers are in flight and the level is not collecting, it counts consecutive frames in which
 * every safe-area tile is still, then runs one step. A step extracts features, asks the agent for
 * an action, extracts the label, takes a snapshot and performs the action; a human move goes
 * through the same path but performs nothing.
 */
using Game.AI.Agents;
using Game.AI.Extractors;
using Game.Components;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Game.AI
{
    public class AIEnvironment : Component
    {
        /// <summary>
        /// This is compared against the squared linear velocity, so the default 0.01 treats a tile
        /// as still when its speed is below 0.1.
        /// </summary>
        public float VelocityEpsilon { get; set; } = 0.01f;

        private List<FeatureExtractor> featureExtractors = new List<FeatureExtractor>();
        private LabelExtractor labelExtractor = null;
        private IAIAgent agent = null;

        private AILogger logger = null;

        /// <summary>
        /// Counts down the still frames still required before a step. A negative value means the
        /// board has settled; OnStart replaces the initial -1 with 5.
        /// </summary>
        private int tilesStopped = -1;
        /// <summary>
        /// The fixed seed for the AI random stream makes the agent's random choices repeat from run
        /// to run.
        /// </summary>
        private int seed = 42;
        /// <summary>
        /// Incremented both for agent steps and for recorded human moves.
        /// </summary>
        private int stepNum = 0;

        public ISnapshotManager SnapshotManager { get; }

        public AIEnvironment(ISnapshotManager snapshotManager)
        {
            SnapshotManager = snapshotManager;
        }

        private string GetLoggerPath()
        {
            var directory = Directory.CreateDirectory("Logs");
            var timestamp = GetTimeStamp();
            return System.IO.Path.Combine(directory.FullName, "AI_" + timestamp + ".log");
        }

        private string GetSnapshotPath()
        {
            var directory = Directory.CreateDirectory("Snapshots");
            var levelId = SanitizeName(World.GetGlobalComponent<Level>().Data.Id);
            var timestamp = GetTimeStamp();
            return System.IO.Path.Combine(directory.FullName, "AI_" + levelId + "_" + timestamp + ".snapshots");
        }

        /// <summary>
        /// Splits the name on every invalid file-name character and drops the empty pieces, so
        /// "/a//b" becomes "a_b": runs of invalid characters collapse into one underscore, and
        /// leading or trailing ones vanish.
        /// </summary>
        private static string SanitizeName(string name)
        {
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            return string.Join("_", name.Split(invalidChars, System.StringSplitOptions.RemoveEmptyEntries));
        }

        private static string GetTimeStamp()
        {
            // Uses UTC with hyphens instead of colons, because colons are not allowed in Windows
            // file names.
            return System.DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH-mm-ss", DateTimeFormatInfo.InvariantInfo);
        }

        public override void OnStart()
        {
            // Registered globally, but AILogger writes only the entries whose category is "AI".
            logger = new AILogger("AI", new StreamWriter(GetLoggerPath()));
            Log.Settings.AddLogger(logger);

            Random.Init(RandomType.AI, new SystemRandom(seed));
            foreach (var type in Random.GetSeedInfo())
            {
            }

            // Arms the countdown so that the first agent step waits for the board to settle.
            ResetTilesStopped();

            World.GetGlobalComponent<GameLogic>().VictoryCondition.ConditionFulfilled += LevelCompleted;
            World.GetGlobalComponent<GameLogic>().FailCondition.ConditionFulfilled += LevelFailed;

            var eventManager = World.GetGlobalComponent<EventManager>();
            // Human moves are recorded only until SetAgent removes this handler.
            eventManager.OnMoved += HumanMove;
        }

        public override void OnStop()
        {
            // The constructor may receive a null manager. Snapshots are written once, here, into a
            // new timestamped file.
            if (SnapshotManager != null)
            {
                using (var snapshotWriter = new FileStream(GetSnapshotPath(), FileMode.Create))
                {
                    SnapshotManager.SaveSnapshots(snapshotWriter);
                }
            }

            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnMoved -= HumanMove;

            World.GetGlobalComponent<GameLogic>().FailCondition.ConditionFulfilled -= LevelFailed;
            World.GetGlobalComponent<GameLogic>().VictoryCondition.ConditionFulfilled -= LevelCompleted;

            // The logger is unregistered before its writer is disposed, so no later entry reaches
            // a closed stream.
            Log.Settings.RemoveLogger(logger);
            logger.Dispose();

            labelExtractor?.Dispose();
            foreach (var extractor in featureExtractors)
            {
                extractor.Dispose();
            }
        }

        public override void OnUpdate()
        {
            if (agent != null && !World.GetGlobalComponent<InputHandler>().InputBlocked && World.GetGlobalComponent<GameLogic>().InProgressFlyerCount == 0 && !World.GetGlobalComponent<Level>().IsCollecting)
            {
                // From a reset value of 5, six consecutive still updates bring the counter to -1,
                // and the seventh update runs the step.
                if (IsTilesStopped())
                {
                    Step();
                    ResetTilesStopped();
                }
                else
                {
                    // A countdown that is still running is restarted whenever any tile moves.
                    CheckTilesStopped();
                }
            }
        }

        internal List<FeatureExtractor> GetFeatureExtractors()
        {
            return featureExtractors;
        }

        internal void AddFeatureExtractor(FeatureExtractor extractor)
        {
            featureExtractors.Add(extractor);
        }

        internal void SetLabelExtractor(LabelExtractor extractor)
        {
            labelExtractor = extractor;
        }

        /// <summary>
        /// Switches from recording human moves to agent play. If this runs before OnStart, OnStart
        /// subscribes HumanMove again.
        /// </summary>
        internal void SetAgent(IAIAgent agent)
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnMoved -= HumanMove;

            this.agent = agent;
        }

        private void Step()
        {
            ++stepNum;

            // Features are taken before the action runs, so they describe the board the action was
            // chosen on.
            ExtractFeatures();
            var action = agent?.PickAction();
            ExtractLabels(action);
            TakeSnapshot(action);
            action.DoAction();
        }

        private void ExtractFeatures()
        {
            foreach (var extractor in featureExtractors)
            {
                extractor.Extract();
            }
        }

        private void ExtractLabels(IAIAction action)
        {
            labelExtractor?.SetLabel(action);
            labelExtractor?.Extract();
        }

        private void TakeSnapshot(IAIAction action)
        {
            SnapshotManager?.CreateSnapshot(action);
        }

        /// <summary>
        /// The human has already made the move, so the action is built only for labelling and the
        /// snapshot and is not performed.
        /// </summary>
        private void HumanMove(Tile tile)
        {
            ++stepNum;

            ExtractFeatures();
            IAIAction action = new ClickTileAIAction(this) { Target = tile };
            ExtractLabels(action);
            TakeSnapshot(action);
        }

        private bool IsTilesStopped()
        {
            return tilesStopped < 0;
        }

        private void ResetTilesStopped()
        {
            tilesStopped = 5;
        }

        private void CheckTilesStopped()
        {
            // All returns true on an empty sequence, so an empty safe area counts as stopped.
            var stopped = World.GetGlobalComponent<Level>().TilesOnStageInSafeArea.All(x => x.GetComponent<RigidBody2D>().LinearVelocity.LengthSq < VelocityEpsilon);

            if (stopped)
            {
                --tilesStopped;
            }
            else
            {
                ResetTilesStopped();
            }
        }

        private void LevelCompleted()
        {
            // Removal is queued on the world context instead of being done inside the condition's
            // callback. Victory and failure end the session the same way.
            World.Context.Post(t => GameObject.RemoveComponent(this), this);
        }

        private void LevelFailed()
        {
            World.Context.Post(t => GameObject.RemoveComponent(this), this);
        }
    }
}
