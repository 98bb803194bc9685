/*
 * Records its GameObject's world position on each update, in the editor as well as at runtime,
 * unless Freeze holds the last value. Mode reads and writes the world's visibility manager and
 * reports Disabled when there is none.
 */
namespace Ixtarex.Engine
{
    [Component("Graphics/Visibility/Detector", false)]
    public class VisibleSetDetector : Component
    {
        Vector3 detectionPosition;
        public bool Freeze { get; set; }
        public VisibilityMode Mode
        {
            get
            {
                if (World.GetVisibilityManager() != null)
                    return World.GetVisibilityManager().Mode;
                return VisibilityMode.Disabled;
            }
            set
            {
                // Writes only when a manager exists and the value differs from the current one.
                if (World.GetVisibilityManager() != null
                    && value != Mode)
                    World.GetVisibilityManager().Mode = value;
            }
        }

        public override void OnEditorUpdate()
        {
            OnUpdate();
        }

        public override void OnUpdate()
        {
            if (Freeze == false)
            {
                detectionPosition = GameObject.WorldPosition;
            }
        }

        public bool ShowViewBox { get; set; }

        public Vector3 DetectionPosition => detectionPosition;
    }
}
