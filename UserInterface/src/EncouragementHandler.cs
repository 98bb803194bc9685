/*
 * Shows encouragement texts on the top UI layer, one at a time, in response to game events. A
 * collected cluster can produce a text only while the level is running, moves remain, texts are
 * enabled and the cluster exceeds the level's limit. Skill activation disables texts until the
 * skill is totally over. When the level ends, pending texts are dropped and a win text is sent
 * once the character starts moving to the centre. textShowing holds the text on stage; removing it
 * disposes it and shows the next queued one.
 */
using Game.LevelEnd;
using System;
using System.Collections.Generic;
using Game.Scripts;
using Game.Scripts.Events;
using Ixtarex.Engine.UI.Flash.Display;
using System.Linq;
using UserInterface.MovieClips;
using Game.Scripts.TapLogic;
using Game.Components;
using Game.Characters;
using System.Threading.Tasks;

namespace UserInterface
{
    public class EncouragementHandler : IDisposable, Game.ISkippable
    {
        private readonly GameLogic gameLogic;
        private readonly EventManager eventManager;

        private EncouragementText textShowing;
        private readonly Queue<EncouragementText> textsToShow = new Queue<EncouragementText>();
        private bool disposed = false;
        private bool enabled = true;
        public EncouragementHandler(GameLogic gameLogic, EventManager eventManager)
        {
            // Both dependencies are required because the constructor subscribes to their events
            // immediately.
            this.gameLogic = gameLogic ?? throw new System.ArgumentNullException(nameof(gameLogic));
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));

            gameLogic.OnLevelEnding += OnLevelEnding;
            eventManager.OnClusterCollected += ShowClusterText;
            eventManager.OnSkillActivated += DisableTexts;
            eventManager.OnSkillOverTotally += EnableTexts;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                gameLogic.OnLevelEnding -= OnLevelEnding;
                eventManager.OnClusterCollected -= ShowClusterText;
                eventManager.OnSkillActivated -= DisableTexts;
                eventManager.OnSkillOverTotally -= EnableTexts;
                disposed = true;
            }
        }

        /// <summary>
        /// Queued texts are disposed; the text on screen is only removed from its parent here.
        /// </summary>
        public void Skip()
        {
            foreach (EncouragementText text in textsToShow)
            {
                text.Dispose();
            }
            textsToShow.Clear();
            if (textShowing != null)
            {
                textShowing.Parent.RemoveChild(textShowing);
            }
        }

        private void OnLevelEnding(LevelEndSequence sequence)
        {
            // Subscribes to the sequence before clearing pending texts, so the win text arrives
            // after the clear.
            sequence.OnCharacterStartsMovingToCenter += Sequence_OnCharacterStartsMovingToCenterAsync;
            Skip();
        }

        /// <summary>
        /// async void because it is an event handler; it awaits the win text being removed.
        /// </summary>
        private async void Sequence_OnCharacterStartsMovingToCenterAsync(object sender, EventArgs e)
        {
            await ShowYouWin();
        }

        /// <summary>
        /// Plays the win sound and sends the text through the queue. The returned task completes
        /// when that text leaves the stage.
        /// </summary>
        private Task ShowYouWin()
        {
            Root.Instance.AudioGlobalActor?.StartAction(@"m_win");
            var youWin = new Encouragement_Win();
            SendText(youWin);
            return youWin.WhenRemovedFromStage();
        }

        private void ShowClusterText(Cluster cluster)
        {
            // These locals come from Root and shadow the injected fields.
            var gameLogic = Root.GetGlobalComponent<GameLogic>();
            var level = Root.GetGlobalComponent<Level>();
            if (!gameLogic.IsLevelEnded
                && gameLogic.MoveCounterCondition.GetRemaining() > 0
                && enabled
                && (!level.LargestClusterToCollect.HasValue || cluster.Count > level.LargestClusterToCollect)
                )
            {
                // The text and tier depend on cluster length; a null name means this length earns
                // no text.
                var (textName, textIndex) = level.GetComponent<Rewarding>().GetEncourageTextAndTierAtLength(cluster.Count);
                if (textName != null)
                {
                    var text = EncouragementTextFactory.CreateEncouragementText(textName, textIndex);
                    // ShowText is used directly, so when a text is already on screen this one is
                    // neither shown nor queued.
                    ShowText(text);
                    var character = Root.GetGlobalComponent<CharacterManager>().Character;
                    // The character celebrates only if it has an animation controller and the
                    // cluster reaches the configured size.
                    if (character.AnimationController != null
                        && cluster.Count >= Root.GetGlobalComponent<GameSettings>().CharacterCelebrationClusterSizeLimit)
                    {
                        character.AnimationController.PlayCelebrate(false);
                    }
                }
            }
        }

        private void SendText(EncouragementText text)
        {
            bool result = ShowText(text);
            if (!result)
            {
                textsToShow.Enqueue(text);
            }
        }

        /// <summary>
        /// Returns false without touching the text when another text is already showing; the caller
        /// decides whether to queue it.
        /// </summary>
        private bool ShowText(EncouragementText text)
        {
            bool result = false;
            if (textShowing == null)
            {
                textShowing = text;
                text.RemovedFromStage += TextRemovedFromStage;
                Layers.TopLayer.AddChild(text);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Disposes the finished text and clears the slot before showing the next, since ShowText
        /// needs an empty slot.
        /// </summary>
        private void TextRemovedFromStage(object sender, EventArgs args)
        {
            textShowing.Dispose();
            textShowing = null;
            ProcessQueue();
        }

        /// <summary>
        /// Shows at most one queued text; the rest wait for the next removal.
        /// </summary>
        private void ProcessQueue()
        {
            if (textsToShow.Any())
            {
                EncouragementText nextToShow = textsToShow.Dequeue();
                ShowText(nextToShow);
            }
        }

        private void EnableTexts()
        {
            enabled = true;
        }

        private void DisableTexts(Cluster obj)
        {
            enabled = false;
        }
    }
}
