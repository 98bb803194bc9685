/*
 * Moves and scales a target between two key positions. It picks the position and scale
 * transitionings by how many keys apart the start and end are. Init writes the start and end keys
 * into both selected components' settings and then snaps their targets to the start. Start then
 * launches both transitions.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/Movement")]
    public class Movement : Ixtarex.Engine.Component
    {
        public PositionTransitioningSelector PositionTransitioningSelector { get; set; }
        public ScaleTransitioningSelector ScaleTransitioningSelector { get; set; }

        public List<GameObject> KeyPositions { get; set; }
        public int StartKeyIndex { get; set; }
        public int EndKeyIndex { get; set; }

        private PositionTransitioning PositionTransitioning =>
            PositionTransitioningSelector.GetComponent(MovementLength);

        private ScaleTransitioning ScaleTransitioning => ScaleTransitioningSelector.GetComponent(MovementLength);

        /// <summary>
        /// This is a signed key distance. Start 2 and end 5 give 3, which picks the range
        /// containing 3. A move back down the keys gives a negative value.
        /// </summary>
        private int MovementLength => EndKeyIndex - StartKeyIndex;

        [Verb]
        public void Init()
        {
            // The nodes must be set first, because each Init reads FromNode to place its target.
            InitTransitionNodes();
            InitTransitions();
        }

        [Verb]
        public void Start()
        {
            StartTransitions();
        }

        private void InitTransitions()
        {
            PositionTransitioning.Init();
            ScaleTransitioning.Init();
        }

        private void InitTransitionNodes()
        {
            var startPosition = KeyPositions[StartKeyIndex];
            var endPosition = KeyPositions[EndKeyIndex];

            // This writes into the selected component's own Settings. Another Movement that
            // selects the same component therefore shares these nodes.
            PositionTransitioning.Settings.FromNode = startPosition;
            PositionTransitioning.Settings.ToNode = endPosition;

            ScaleTransitioning.Settings.FromNode = startPosition;
            ScaleTransitioning.Settings.ToNode = endPosition;
        }

        private void StartTransitions()
        {
            PositionTransitioning.Start();
            ScaleTransitioning.Start();
        }
    }
}
