/*
 * Turns touch drags and mouse input over an interactive area into a scroll position, measured in
 * entries, along one axis of a collection. The constructor measures world units per screen pixel
 * on the collection root's plane and divides by the spacing between entries to get entries per
 * pixel. It also derives the scrollable Range from the entry count and optional trimming. Input
 * events from the area, its stage and the mouse go to the current state object, which moves
 * Position and swaps states through the context interface. UpdateDisplacement turns Position into
 * a centre index and a displacement, which the collection manager reads through the registered
 * getter.
 */
using Game.Scripts;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface.CollectionControllerStates;

namespace UserInterface
{
    public sealed class CollectionController : ICollectionControllerContext, IDisposable
    {
        /// <summary>
        /// Entries that fit across the whole area on its larger axis: twice the half-extent
        /// converted to entries.
        /// </summary>
        public readonly float EntriesPerScreen;

        private readonly InteractiveObject area;
        private readonly Stage areaStage;
        private GameObject collectionRoot;
        /// <summary>
        /// Entries moved per screen pixel; the component for the axis that does not scroll is zero.
        /// </summary>
        private Vector2 entryPerPixel;
        private int centerIndex;
        private ICollectionControllerState state;

        public float StretchLength { get; }
        /// <summary>
        /// Position divided by the length of Range; with Range 0..9 and Position 4.5 this gives
        /// 0.5.
        /// </summary>
        public float PositionRatio => Position / (Range.Max - Range.Min);
        public float Position { get; private set; } = 0f;
        public float SnapSpeed { get; }
        public bool SnapToPosition { get; }
        public Mouse Mouse { get; private set; } = GameApplication.Instance.GetSystem<InputManager>().Mouse;
        public int DraggingMomentumWindow { get; }
        public Vector2 DriftMultiplier { get; }
        public Vector2 PixelMultiplier => entryPerPixel;
        public Range<float> Range { get; }
        /// <summary>
        /// Share of the range covered by the screen, using the larger of screen width and height
        /// converted to entries; the non-scrolling component is zero, so this is effectively the
        /// scroll axis.
        /// </summary>
        public float ViewRatio => GameMath.Max(GameMath.Abs(RenderTarget.ScreenRenderTarget.Width * entryPerPixel.X), GameMath.Abs(RenderTarget.ScreenRenderTarget.Height * entryPerPixel.Y)) / (Range.Max - Range.Min);
        /// <summary>
        /// Explicit implementation lets states write Position while the public setter stays
        /// private.
        /// </summary>
        float ICollectionControllerContext.Position { get => Position; set => Position = value; }
        Mouse ICollectionControllerContext.Mouse => Mouse;

        public event Action<int> OnValueChanged;

        /// <summary>
        /// OnValueChanged is raised only when the rounded centre index actually changes, not on
        /// every position update.
        /// </summary>
        public int CenterIndex
        {
            get => centerIndex;
            private set
            {
                if (value != centerIndex)
                {
                    centerIndex = value;
                    OnValueChanged?.Invoke(value);
                }
            }
        }

        public ICollectionControllerState State
        {
            get => state;
            private set
            {
                state = value;
            }
        }
        /// <summary>
        /// Raised from ChangeState with the new state.
        /// </summary>
        public event Action<ICollectionControllerState> StateChanged;

        private float displacement = 0f;
        private bool disposed = false;

        /// <summary>
        /// appliedScaleOnRoot scales the child node's local position so the entry spacing matches a
        /// scaled root.
        /// </summary>
        public CollectionController(InteractiveObject area, ICollectionManager collectionSelector, float appliedScaleOnRoot = 1f)
        {
            State = new Idle(this);

            this.area = area;
            this.areaStage = area.Stage;
            this.collectionRoot = collectionSelector.CollectionSettings.Root;

            Vector2 unitsPerPixel = CalculateUnitsPerPixel(collectionRoot.WorldPosition);
            // The child node's local position is taken as the spacing between consecutive entries.
            Vector2 stepEntrySize = new Vector2(collectionSelector.CollectionSettings.ChildNode.LocalPosition) * appliedScaleOnRoot;

            // Keeps only the dominant axis, so scrolling runs along one axis; spacing (3, 0.5)
            // becomes (3, 0), and a tie keeps Y.
            if (GameMath.Abs(stepEntrySize.X) > GameMath.Abs(stepEntrySize.Y))
            {
                stepEntrySize.Y = 0;
            }
            else
            {
                stepEntrySize.X = 0;
            }

            // Near-zero spacing yields 0 instead of dividing; e.g. 0.01 units per pixel and
            // spacing 2 give 0.005 entries per pixel, i.e. 200 pixels per entry.
            this.entryPerPixel = new Vector2(GameMath.Abs(stepEntrySize.X) > 0.000001f ?
                                                unitsPerPixel.X / stepEntrySize.X :
                                                0f,
                                             GameMath.Abs(stepEntrySize.Y) > 0.000001f ?
                                                unitsPerPixel.Y / stepEntrySize.Y :
                                                0f);

            // Half the area's extent in pixels, converted to entries.
            Vector2 entriesPerHalfScreen = (area.AbsoluteBounds.Center - area.AbsoluteBounds.Min) * entryPerPixel;
            EntriesPerScreen = GameMath.Max(entriesPerHalfScreen.X, entriesPerHalfScreen.Y) * 2;

            float rangeMin = 0f;
            // Raises the minimum by the half-screen entry count less 1.5, never below 0; with 4
            // entries per half screen, rangeMin becomes 2.5.
            if (collectionSelector.CollectionSettings.TrimBegin)
            {
                rangeMin += GameMath.Max(0, (entriesPerHalfScreen.X > entriesPerHalfScreen.Y ? entriesPerHalfScreen.X : entriesPerHalfScreen.Y) - 1.5f);
            }

            // Starts at the last entry index; with 10 entries, TrimEnd and 4 per half screen,
            // rangeMax becomes 9 - 3.5 = 5.5.
            float rangeMax = collectionSelector.Entries.Count - 1;
            if (collectionSelector.CollectionSettings.TrimEnd)
            {
                rangeMax -= GameMath.Max(0, (entriesPerHalfScreen.X > entriesPerHalfScreen.Y ? entriesPerHalfScreen.X : entriesPerHalfScreen.Y) - 0.5f);
            }
            Range = new Range<float>(rangeMin, rangeMax);

            StretchLength = collectionSelector.CollectionSettings.StretchLength;
            SnapSpeed = collectionSelector.CollectionSettings.SnapSpeed;
            SnapToPosition = collectionSelector.CollectionSettings.SnapToPosition;
            DraggingMomentumWindow = collectionSelector.CollectionSettings.DraggingMomentumWindow;
            // Unit direction of the scroll axis scaled by the configured multiplier, with Y
            // negated.
            DriftMultiplier = collectionSelector.CollectionSettings.DriftMultiplier * stepEntrySize.GetNormalized() * new Vector2(1f, -1f);

            // These subscriptions are removed again in Dispose.
            ListenArea(true);
            ListenAreaStage(true);
            Mouse.InputReceived += MouseScroll;
            collectionSelector.SetDisplacementGetter(DisplacementGetter);
        }

        /// <summary>
        /// Toggles only touch-begin on the area; stage move and end handlers and the mouse handler
        /// stay subscribed.
        /// </summary>
        public void EnableScrolling(bool enable)
        {
            ListenArea(enable);
        }

        public void Dispose()
        {
            // The flag keeps repeated calls from unsubscribing twice.
            if (!disposed)
            {
                ListenArea(false);
                ListenAreaStage(false);
                Mouse.InputReceived -= MouseScroll;
                disposed = true;
            }
        }

        private void ListenArea(bool listen)
        {
            if (area == null)
            {
                return;
            }
            if (listen)
            {
                area.TouchBegin += TouchBegin;
            }
            else
            {
                area.TouchBegin -= TouchBegin;
            }
        }

        /// <summary>
        /// Move and end are listened to on the stage rather than the area, so they arrive wherever
        /// on the stage they occur.
        /// </summary>
        private void ListenAreaStage(bool listen)
        {
            if (areaStage == null)
            {
                return;
            }

            if (listen)
            {
                areaStage.TouchMove += TouchMove;
                areaStage.TouchEnd += TouchEnd;
            }
            else
            {
                areaStage.TouchMove -= TouchMove;
                areaStage.TouchEnd -= TouchEnd;
            }
        }

        void ICollectionControllerContext.ChangeState(ICollectionControllerState newState)
        {
            State = newState;
            StateChanged?.Invoke(State);
        }

        void ICollectionControllerContext.UpdateDisplacement()
        {
            // Lets Position overshoot each end of Range by at most StretchLength.
            Position = GameMath.Clamp(Position, Range.Min - StretchLength, Range.Max + StretchLength);

            // Adds 0.5 and truncates to round, then clamps to 0..(int)Range.Max. Position 2.3
            // gives index 2, offset 0.8 and displacement -0.6; Position 2.7 gives index 3, offset
            // 0.2 and displacement 0.6.
            CenterIndex = GameMath.Clamp((int)((Position) + 0.5f), 0, (int)Range.Max);
            float currentOffset = (Position + 0.5f) - CenterIndex;
            displacement = GameMath.Lerp(1f, -1f, currentOffset);
        }

        public void Update(Time deltaTime) => State.Update(deltaTime);

        /// <summary>
        /// Moves instantly without changing state, then recomputes index and displacement.
        /// </summary>
        public void JumpTo(float position)
        {
            Position = position;
            (this as ICollectionControllerContext).UpdateDisplacement();
        }

        /// <summary>
        /// Replaces the state with Snapping toward the index without clamping it; ScrollToFloat
        /// clamps to Range first.
        /// </summary>
        public void ScrollTo(int centerIndex)
        {
            State = new Snapping(this, centerIndex);
        }

        public void ScrollToFloat(float centerIndex)
        {
            float clampedIndex = GameMath.Clamp(centerIndex, Range.Min, Range.Max);
            State = new Snapping(this, clampedIndex);
        }

        /// <summary>
        /// Each input is forwarded to the current state, so what it does depends on that state.
        /// </summary>
        private void TouchBegin(object sender, TouchEventArgs args) => State.TouchBegin(sender, args);
        private void TouchMove(object sender, TouchEventArgs args) => State.TouchMove(sender, args);
        private void TouchEnd(object sender, TouchEventArgs args) => State.TouchEnd(sender, args);
        private void MouseScroll(object sender, EventArgs e) => State.MouseScroll(sender, e);

        /// <summary>
        /// Intersects the camera rays through the top-left and bottom-right screen corners with a
        /// plane through the given point facing the camera's forward axis. The world distance
        /// between the two hits, divided by the screen size, is world units per pixel on that
        /// plane.
        /// </summary>
        private Vector2 CalculateUnitsPerPixel(Vector3 pointOfPlane)
        {
            Vector2 dimensions = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

            CameraComponent camera = area.Stage.World.MainCamera.GetComponent<CameraComponent>();
            Plane verticalPlane = Plane.FromPointNormal(pointOfPlane, camera.GameObject.WorldRotation * Vector3.Front);
            Line3 leftTopLine = camera.ScreenRatioToWorld(Vector2.Zero);
            Vector3 leftWorld = verticalPlane.IntersectWithLine(leftTopLine);
            Line3 rightBottomLine = camera.ScreenRatioToWorld(Vector2.One);
            Vector3 rightWorld = verticalPlane.IntersectWithLine(rightBottomLine);

            return new Vector2((rightWorld - leftWorld)) / dimensions;
        }

        /// <summary>
        /// Registered with the collection manager so it can read the centre index together with its
        /// fractional displacement.
        /// </summary>
        private Tuple<int, float> DisplacementGetter()
        {
            return Tuple.Create(CenterIndex, displacement);
        }
    }
}
