/*
 * While attached to a GameLogic, this system listens for finished levels and reports each one to
 * the server as a LEVEL_END call carrying the level number and the remaining steps. For Main and
 * PostProgress levels it also updates the player's consecutive-result record, then sends a
 * QUERY_HESTIA_CONFIG message. The server's reply is awaited in the background, and
 * LevelFinishAnswered then emits whether a reply arrived. The subscription lives from
 * OnComponentAdded until OnComponentRemoved.
 */
using Ixtarex.Engine;
using Game.Levels;
using Game.Scripts;
using Newtonsoft.Json.Linq;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Game.Scripts.Events;
namespace Game.Online
{
    /// <summary>
    /// Sends LEVEL_END message to the server with the level number (negative on failure)
    /// and the remaining steps, and reports whether the server answered.
    /// </summary>
    [ComponentSystem(ComponentSystemCreationMode.DEFAULT)]
    public class LevelFinishSender : ComponentSystem<GameLogic>, IFastAccess
    {
        [FastAccess]
        private readonly Subject<bool> levelFinishAnswered = new Subject<bool>();

        public IObservable<bool> LevelFinishAnswered => levelFinishAnswered;
        private PlayerSave PlayerSave => World.GetGlobalComponent<PlayerSave>();

        [FastAccess]
        private IDisposable disposable;

        protected override void OnComponentAdded(GameLogic gameLogic, ComponentGroup group)
        {
            disposable = gameLogic.WhenLevelFinished.Subscribe(SendLevelFinished);
        }

        protected override void OnComponentRemoved(GameLogic gameLogic, ComponentGroup group)
        {
            // The null-conditional call makes removal harmless even if no subscription exists.
            // Clearing the field leaves no stale handle for the next add.
            disposable?.Dispose();
            disposable = null;
        }

        private void SendLevelFinished(LevelFinishedEventArgs args)
        {
            if (args.LevelInfo == null) return;

            // The sign of the level encodes the outcome: level 7 is sent as 7 on success and as -7
            // on failure.
            JObject data = new JObject
            {
                { "level", args.Success ? args.LevelInfo.Number : -args.LevelInfo.Number },
                { "remainingSteps",args.RemainingSteps }
            };
            Task<NetworkMessage> task = TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.LEVEL_END, data, 5000);

            if (args.LevelInfo.Type == LevelType.Main ||
                args.LevelInfo.Type == LevelType.PostProgress)
            {
                PlayerSave.UpdateConsecutives(args.Success);
            }

            // The reply is awaited off the handler, so the save update and the config query run
            // without waiting for the server.
            MoreAsync.FireAndForgetTask(CheckConnectionStatus(task));

            TypedNetworkMessage<object>.Send(ENetworkMessageType.QUERY_HESTIA_CONFIG, 0);
        }


        private async Task CheckConnectionStatus(Task<NetworkMessage> call)
        {
            NetworkMessage answer = await call;
            // If this system's token is cancelled while the call is pending, the method stops here
            // and nothing is emitted.
            CancellationToken.ThrowIfCancellationRequested();
            // A null answer emits false, and any reply emits true.
            levelFinishAnswered.OnNext(answer != null);
        }
    }
}
