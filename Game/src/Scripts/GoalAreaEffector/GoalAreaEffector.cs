/*
 * Plays a VFX on the nearest dotted line whenever the GoalArea on the same GameObject finishes
 * collecting a tile. The handler stores the tile's world position and picks the active DottedLine
 * whose GameObject lies closest to it. It then spawns the VFX at that position projected onto the
 * line, rotated to match the line's GameObject. Both fields are shared between these steps, so the
 * position must be stored before the search runs.
 */
using Ixtarex.Engine;
using System.ComponentModel;
using System.Linq;
using Game.Scripts.Events;
using Ixtarex.Util;
using Game.Components;

namespace Game.Scripts.GoalAreaEffector
{
    public class GoalAreaEffector : Component
    {
        private DottedLine dottedLine;
        private Vector3 triggerWorldPosition;
        
        [Browsable(false)]
        public string VfxTemplateName { get; set; }

        public override void OnStart()
        {
            GoalArea goalArea = GetComponent<GoalArea>();
            goalArea.OnFinishCollection += OnTriggerEnterTargetTile;
        }

        protected override void OnDestroy()
        {
            GoalArea goalArea = GetComponent<GoalArea>();
            goalArea.OnFinishCollection -= OnTriggerEnterTargetTile;
        }

        private void OnTriggerEnterTargetTile(Tile tile)
        {
            triggerWorldPosition = tile.GameObject.WorldPosition;
            dottedLine = FindClosestDottedLine();
            CreateVfx();
        }

        private DottedLine FindClosestDottedLine()
        {
            var dottedLines = GameApplication.Instance.World.EnumerateActiveComponents<DottedLine>();
            // With no active dotted lines this yields null, and CreateVfx then spawns nothing.
            return dottedLines.Any() ? dottedLines.MinBy(CalculateDistanceFromDottedLine) : null;
        }

        private float CalculateDistanceFromDottedLine(DottedLine dottedLine)
        {
            Vector3 worldPosition = dottedLine.GameObject.WorldPosition;
            float distance = Vector3.Distance(triggerWorldPosition, worldPosition);
            return distance;
        }
        private void CreateVfx()
        {
            if (dottedLine != null)
            {
                World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(VfxTemplateName,
                    ProjectWorldPointToDottedLine(triggerWorldPosition), RotateAsDottedLine);
            }
        }

        private Vector3 ProjectWorldPointToDottedLine(Vector3 worldPoint)
        {
            Vector3 a = dottedLine.StartBound;
            Vector3 b = dottedLine.EndBound;
            Vector3 ap = worldPoint - a;
            Vector3 ab = b - a;
            // Projects onto the infinite line through StartBound and EndBound without clamping to
            // the segment. With a at (0,0,0), b at (10,0,0) and the point at (12,3,0), the result
            // is (12,0,0).
            Vector3 projection = (Vector3.Project(ap, ab) + a);
            return projection;
        }

        private void RotateAsDottedLine(GameObject gameObject)
        {
            gameObject.WorldRotation = dottedLine.GameObject.WorldRotation;
        }        
    }
}
