/*
 * Scales a background object so its Width by Height content matches the area the main camera sees
 * at the object's distance. Each setter reruns the calculation only when its value actually
 * changes, and OnActivate reruns it too. UpdateScale does nothing while the component is inactive.
 * The ScaleType decides how the horizontal and vertical ratios are combined, and Zoom is then
 * applied to all three axes.
 */
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class BgScaler : Component
    {
        public enum ScaleType
        {
            Fill,
            Fit,
            FitHorizontal,
            FitVertical,
            Stretch
        }

        /// <summary>
        /// Stretch is the default, so each axis is scaled independently and Z stays at 1.
        /// </summary>
        private ScaleType fit = ScaleType.Stretch;
        private float width;
        private float height;
        private float zoom = 1.0f;

        public ScaleType Fit
        {
            get
            {
                return fit;
            }

            set
            {
                if (fit != value)
                {
                    fit = value;
                    UpdateScale();
                }
            }
        }

        public float Width
        {
            get
            {
                return width;
            }

            set
            {
                if (width != value)
                {
                    width = value;
                    UpdateScale();
                }
            }
        }

        public float Height
        {
            get
            {
                return height;
            }

            set
            {
                if (height != value)
                {
                    height = value;
                    UpdateScale();
                }
            }
        }

        public float Zoom
        {
            get
            {
                return zoom;
            }

            set
            {
                if (zoom != value)
                {
                    zoom = value;
                    UpdateScale();
                }
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            UpdateScale();
        }

        private void UpdateScale()
        {
            if (Active)
            {
                float dist = GameObject.WorldPosition.Distance(World.MainCamera.GameObject.WorldPosition);
                // The visible size at a distance is 2·tan(fov/2)·dist. For example, a 90° field of
                // view at distance 10 gives 2·1·10 = 20 world units.
                float vw = 2.0f * GameMath.Tan(World.MainCamera.HorizontalFov * 0.5f) * dist;
                float vh = 2.0f * GameMath.Tan(World.MainCamera.VerticalFov * 0.5f) * dist;

                // These are per-axis ratios of view size to content size. For example, a view of
                // 20 by 15 over content of 10 by 10 gives scaleX 2 and scaleY 1.5.
                float scaleX = vw / Width;
                float scaleY = vh / Height;

                float scaleZ = 1.0f;

                switch (Fit)
                {
                    // Fill uses the larger ratio, so the content covers the whole view and the
                    // overflow is cropped. With scaleX 2 and scaleY 1.5, every axis becomes 2.
                    case ScaleType.Fill:
                        {
                            float scale = GameMath.Max(scaleX, scaleY);
                            scaleZ = scale;
                            scaleY = scale;
                            scaleX = scale;
                        }
                        break;

                    // Fit uses the smaller ratio, so all the content stays visible and gaps may
                    // remain. With the same numbers, every axis becomes 1.5.
                    case ScaleType.Fit:
                        {
                            float scale = GameMath.Min(scaleX, scaleY);
                            scaleZ = scale;
                            scaleY = scale;
                            scaleX = scale;
                        }
                        break;

                    case ScaleType.FitHorizontal:
                        // The horizontal ratio is used on every axis, so the width matches the
                        // view exactly and the height keeps the content's proportions.
                        scaleY = scaleZ = scaleX;
                        break;

                    case ScaleType.FitVertical:
                        // The vertical ratio is used on every axis, so the height matches the view
                        // exactly.
                        scaleX = scaleZ = scaleY;
                        break;

                    case ScaleType.Stretch:
                        break;
                }

                // Zoom multiplies every axis after the fit is chosen. A zoom of 1 leaves the
                // fitted scale unchanged.
                GameObject.LocalScale = new Vector3(scaleX * zoom, scaleY * zoom, scaleZ * zoom);
            }
        }
    }
}
