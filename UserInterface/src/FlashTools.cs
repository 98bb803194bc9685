/*
 * Static helpers for a Flash-style display-list UI: they lay out display objects, run tween-based
 * show and hide animations, manage menus shown behind a blur popup, bind loaded 3D templates into
 * render containers through BdaeDisplay, load bitmaps, and format reward icons and texts. Most
 * members work on global singletons from Root.Instance, such as the stage, viewport, menu stack
 * and UI components. Input is blocked by showing the Layers.UICover layer through DisableUiInput,
 * and several animation and blur paths switch it back off when they finish. The blur flow hangs
 * OnScreenWithBlurRemoved on the blurred menu, so removing that menu hides the blur;
 * RemoveScreenButKeepBlur and SwitchScreenWithBlurAsync detach that handler first to keep the blur
 * up. Template loaders first clear earlier BdaeDisplay children from the render, then build a new
 * one whose scale comes from the caller, a UIScale component, the mesh bounds, or the smaller
 * render side divided by 15.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Components;
using Ixtarex.Engine.UI.Controls;
using Game.Components.PostProcess;
using System.Runtime.CompilerServices;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Animation;
using Game.Utils;
using Ixtarex.CaptainPlanet;
using Game.Boosters;
using Game.Items;
using UserInterface.Screens;
using System.Threading;
using Game.Scripts;
using Game.Characters.Animators;
using Ixtarex.Util;

namespace UserInterface
{
    /// <summary>
    /// Holds no instance state; the only stored value is InventoryItem, and every other member
    /// reads or changes engine singletons or the objects passed in.
    /// </summary>
    static class FlashTools
    {
        #region Properties
        /// <summary>
        /// Scale for templates authored in the layer's own units.
        /// </summary>
        public const float TEMPLATE_SIZE_LAYER = 1f;

        /// <summary>
        /// Inventory item to be displayed when ItemScreen is opened
        /// </summary>
        public static object InventoryItem { get; private set; }
        /// <summary>
        /// Reads false when no PopupBlur global component is registered, because the
        /// null-conditional call yields null and the ?? falls back to false.
        /// </summary>
        static bool IsBlurDisplayed { get => Root.GetGlobalComponent<PopupBlur>()?.IsBlurDisplayed ?? false; }
        #endregion Properties

        /// <summary>
        /// Get all the display object under a point
        /// </summary>
        /// <param name="container"></param>
        /// <param name="globalPoint"></param>
        /// <param name="returnArray"></param>
        public static void GetObjectsUnderPoint(Sprite container, Vector2 globalPoint, ref List<Sprite> returnArray)
        {
            // Depth-first walk in child-index order that appends to returnArray without clearing
            // it, so callers start with an empty list; each parent Sprite is added before its own
            // descendants.
            for (int i = 0; i < container.NumChildren; i++)
            {
                var dispObj = container.GetChildAt(i);
                if (dispObj != null)
                {
                    var bounds = dispObj.WorldBounds;
                    // WorldBounds and globalPoint are both in stage space; recursion enters only
                    // sprites whose bounds contain the point, so a child lying outside its
                    // parent's bounds is never reached.
                    if (bounds.ContainsPoint(globalPoint))
                    {
                        // Only Sprites are collected and descended into; any other display object
                        // under the point is skipped together with its subtree.
                        if (dispObj is Sprite)
                        {
                            returnArray.Add(dispObj as Sprite);
                            GetObjectsUnderPoint(dispObj as Sprite, globalPoint, ref returnArray);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The list uses scrollArea both as its mask and as the source of its bounds, so content is
        /// clipped to that clip's area.
        /// </summary>
        public static UIScrollingList CreateVerticalScrollingList(MovieClip scrollArea)
        {
            UIScrollingList scrolList = new UIScrollingList(typeof(MovieClip));
            // Bounds are taken in scrollArea's own space, and inner and outer bounds both start as
            // this same rectangle.
            Rectangle rect = scrollArea.GetBounds(scrollArea);
            scrolList.InnerBounds = scrolList.OuterBounds = rect;
            scrolList.Mask = scrollArea;
            scrolList.Layout = new VerticalLayout()
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.CENTER,
                VSpacing = 16,
            };
            // The stretch is a tenth of the area height; for example, a 600-unit area gives 60.
            scrolList.BoundsStretch = rect.Height * 0.1f;
            return scrolList;
        }

        /// <summary>
        /// Moves mc vertically so the gap above it, to topMc's bottom edge, equals the gap below
        /// it, to bottomMc's top edge, with all bounds measured in mc's parent space.
        /// </summary>
        public static void VerticalCenterDisplayObject(DisplayObject mc, DisplayObject topMc, DisplayObject bottomMc)
        {
            float top = topMc.GetBounds(mc.Parent).Bottom;
            float bottom = bottomMc.GetBounds(mc.Parent).Top;

            float mcTop = mc.GetBounds(mc.Parent).Top;
            float mcBottom = mc.GetBounds(mc.Parent).Bottom;
            
            // Example: the free band is 100..500 and mc spans 150..250, so (100-150)-(250-500) =
            // 200 and half of it is 100; mc moves to 250..350, leaving 150 above and 150 below.
            mc.Y += ((top - mcTop) - (mcBottom - bottom)) * 0.5f;

        }

        /// <summary>
        /// Stacks the objects top to bottom with a fixed gap and centres the stack in the band
        /// between topMc and bottomMc; mcs is enumerated several times, so it must give the same
        /// sequence each time, and an empty sequence makes First() throw.
        /// </summary>
        public static void VerticalCenterDisplayObjects(IEnumerable<DisplayObject> mcs, DisplayObject topMc, DisplayObject bottomMc, float spacing = 48f)
        {
            DisplayObject firstMc = mcs.First();

            // The band is measured in the first object's parent space, so all objects are taken to
            // share that parent.
            float top = topMc.GetBounds(firstMc.Parent).Bottom;
            float bottom = bottomMc.GetBounds(firstMc.Parent).Top;
            float availableSpace = bottom - top;

            // Starting at -spacing leaves n-1 gaps for n objects: heights 100 and 200 with spacing
            // 48 give -48+148+248 = 348.
            float totalMcsHeight = -spacing;
            mcs.ForEach(mc => totalMcsHeight += (mc.Height + spacing));

            // With the band 100..700 (600 high) and a 348-high stack, Y starts at 100+126 = 226;
            // the objects fill 226..326 and 374..574, leaving 126 below as well.
            float Y = top + (availableSpace - totalMcsHeight) / 2;
            foreach (var mc in mcs)
            {
                // Bounds in the object's own space give the offset of its visible top from its
                // origin; subtracting it puts the visible top, rather than the origin, at Y when
                // the object is unscaled.
                float mcTop = mc.GetBounds(mc).Top;
                mc.Y = Y - mcTop;
                Y += mc.Height + spacing;
            }
        }

        /// <summary>
        /// Spreads the objects across [left, right] so each one gets the same empty margin on both
        /// sides; NaN bounds fall back to a strip centred on x = 540 that is as wide as the
        /// viewport, inset by 16.
        /// </summary>
        public static void DistributeDisplayObjectsHorizontally(IEnumerable<DisplayObject> mcs, float left = float.NaN, float right = float.NaN)
        {
            if (float.IsNaN(left))
            {
                // With a 1080-wide viewport the defaults are left = 540-540+16 = 16 and right =
                // 540+540-16 = 1064.
                left = 540f - Root.Instance.LocalViewport.Width / 2 + 16f;
            }
            if (float.IsNaN(right))
            {
                right = 540f + Root.Instance.LocalViewport.Width / 2 - 16f;
            }

            float totalSpace = right - left;

            float mcsWidth = 0;
            mcs.ForEach(mc => mcsWidth += mc.Width);

            // Free space is split evenly among the objects; each gets half of its share on each
            // side. Example: 1048 wide with three 200-wide objects gives spacing (1048-600)/3 ≈
            // 149.3, so the first object's left edge lands at 16+74.7 ≈ 90.7.
            float spacing = (totalSpace - mcsWidth) / mcs.Count();

            // With no objects the loop never runs and nothing moves.
            float X = left + spacing / 2;
            foreach (var mc in mcs)
            {
                // As in the vertical version, subtracting the own-space left edge aligns the
                // visible left edge, not the origin, with X.
                float mcLeft = mc.GetBounds(mc).Left;
                mc.X = X - mcLeft;
                X += spacing + mc.Width;
            }
        }

        /// <summary>
        /// Center every child of "parent" vertically
        /// Ignores (bg, btnClose)
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="offsetY"></param>
        public static void VerticalCenterScreen(this DisplayObjectContainer parent, float offsetY)
        {
            // Shifts direct children only, by the amount given; nothing here measures them, so the
            // caller works out the centring offset. Children named "bg" or "btnClose" stay in
            // place.
            foreach (var child in parent.Children)
            {
                if (child.Name != "bg" && child.Name != "btnClose")
                {
                    child.Y += offsetY;
                }
            }
        }

        /// <summary>
        /// Plays at once and snaps the icon from the enlarged scale back to originalScale; with the
        /// defaults it goes from 1.4 to 1.0 over 100 ms.
        /// </summary>
        public static Tween AnimateBounce(DisplayObject Icon, float TimeMs = 100f, float originalScale = 1f, float scaleFactor = 1.4f)
        {
            var tween = new Tween(
                    Icon,
                    TimeMs,
                    new TweenProperties(null)
                    {
                        ToValues = new { ScaleX = originalScale, ScaleY = originalScale },
                        FromValues = new { ScaleX = originalScale * scaleFactor, ScaleY = originalScale * scaleFactor },
                        OnComplete = delegate { Icon.ScaleX = Icon.ScaleY = originalScale; }
                    }
                );
            tween.Play();
            return tween;
        }

        /// <summary>
        /// The target is 1.25 times the scale read at call time, and Yoyo brings it back, so an
        /// icon at scale 0.8 swells to 1.0 and returns to 0.8 for each repeat.
        /// </summary>
        public static Tween AnimatePulse(this DisplayObject Icon, float TimeMs = 400, int repeat = 1)
        {
            TweenProperties tProp = new TweenProperties(new { ScaleX = Icon.ScaleX * 1.25f, ScaleY = Icon.ScaleY * 1.25f }) { Yoyo = true, Repeat = repeat };
            return Tween.To(Icon, TimeMs, tProp);
        }

        /// <summary>
        /// Scales the background uniformly so it covers the whole viewport, cropping on one axis
        /// rather than leaving bars.
        /// </summary>
        public static void ResizeBg(Sprite bg)
        {
            //Stretch the Bg so that it will cover the entire screen
            bg.Height = Root.Instance.Stage.LocalViewportSize.Y;
            // Copying ScaleY to ScaleX keeps the aspect ratio after the height was fitted.
            // Example: a 1000x1000 image on a 2400x1080 viewport first becomes 1080 wide, which is
            // too narrow, so the width branch raises it to 2400x2400.
            bg.ScaleX = bg.ScaleY;
            if (bg.Width < Root.Instance.Stage.LocalViewportSize.X)
            {
                bg.Width = Root.Instance.Stage.LocalViewportSize.X;
                bg.ScaleY = bg.ScaleX;
            }
        }

        /// <summary>
        /// Covers the viewport, then centres the background horizontally.
        /// </summary>
        public static void ResizeAndCenterBg(Sprite bg)
        {
            ResizeBg(bg);

            //Center 
            var rect = bg.GetBounds(bg.Parent);
            bg.X = (Root.Instance.Stage.LocalViewportSize.X - bg.Width) * 0.5f - rect.Left;
            // Y is changed only when both the left and the top of those bounds are nonzero;
            // otherwise it keeps its value.
            if (rect.Left != 0 && rect.Top != 0)
            {
                bg.Y = Root.Instance.Stage.LocalViewportSize.Y * 0.5f;
            }
        }

        /// <summary>
        /// Trims characters from the end and adds an ellipsis until the text fits on one line; the
        /// layout is redone after each character removed.
        /// </summary>
        public static void ShortenStringWithThreeDots(string name, Textfield textfield)
        {
            textfield.HtmlText = name;

            int visibleLength = name.Length;

            while (textfield.NumLines > 1 && visibleLength > 0)
            {
                // The post-decrement uses the old length, so the first attempt for "Alexander" is
                // "Alexander…", then "Alexande…"; the loop stops at visibleLength 0, so the
                // shortest result is the first character plus "…".
                textfield.HtmlText = name.Substring(0, visibleLength--) + "…";
            }
        }

        /// <summary>
        /// Converts a point between two containers by going through global space.
        /// </summary>
        public static Vector2 LocalToOtherLocal(DisplayObjectContainer fromMc, DisplayObjectContainer toMc, Vector2 position)
        {
            return toMc.GlobalToLocal(fromMc.LocalToGlobal(position));
        }

        /// <summary>
        /// Returns a black rectangle with the given alpha (128 of 255 by default) drawn in the
        /// cover's own coordinates; the cover is not added to any parent.
        /// </summary>
        public static Sprite CreateCover(Rectangle bounds, byte alpha = 128)
        {
            var cover = new Sprite();
            cover.Name = "cover";
            cover.Graphics.BeginFill(new Color32(0, 0, 0, alpha));
            cover.Graphics.DrawRect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
            return cover;
        }

        /// <summary>
        /// Wraps the callback overload of StartShowAnimation in a Task that completes when the
        /// tween sequence's completion callback fires.
        /// </summary>
        public static Task StartShowAnimationTask(IEnumerable<DisplayObject> topObjects, IEnumerable<DisplayObject> bottomObjects, IEnumerable<GameObject> fadeGameObjects = null, TweenCancellationToken ct = null)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
            // tween sequence's completion callback.
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            StartShowAnimation(topObjects, bottomObjects, () =>
            {
                source.TrySetResult(true);
            }, fadeGameObjects, ct);

            return source.Task;
        }

        /// <summary>
        /// Menu entry animation: top objects slide down from a quarter viewport height above,
        /// bottom objects slide up from half a viewport height below, and buttons pop in once those
        /// slides end. This overload leaves UI input as it is and returns the already playing
        /// sequence.
        /// </summary>
        public static TweenSequence StartShowAnimation(IEnumerable<DisplayObject> topObjects, IEnumerable<DisplayObject> bottomObjects, IEnumerable<DisplayObject> buttonObjects, IEnumerable<object> fadeObjects = null, Action callback = null, TweenCancellationToken ct = null)
        {
            // 'normal menu' animation
            var tweenSeq = new TweenSequence();
            foreach (var topObj in topObjects)
            {
                topObj.Alpha = 0;
                topObj.Y -= Root.Instance.LocalViewport.Height * 0.25f;
                // The target Y is computed after the shift, so it equals the object's resting Y
                // from before the call; the object must therefore be at its resting position when
                // this runs.
                tweenSeq.Add(new Tween(topObj, 400f, new TweenProperties(new { Alpha = 1f, Y = topObj.Y + Root.Instance.LocalViewport.Height * 0.25f }, 0f, Easing.Quadratic.EaseOut), cancellationToken: ct));
            }

            foreach (var bottomObj in bottomObjects)
            {
                bottomObj.Alpha = 0;
                bottomObj.Y += Root.Instance.LocalViewport.Height * 0.5f;
                tweenSeq.Add(new Tween(bottomObj, 400f, new TweenProperties(new { Alpha = 1f, Y = bottomObj.Y - Root.Instance.LocalViewport.Height * 0.5f }, 0f, Easing.Quadratic.EaseOut), cancellationToken: ct));
            }

            foreach (var btnObj in buttonObjects)
            {
                btnObj.Alpha = 0;
                btnObj.ScaleX = btnObj.ScaleY = 0.5f;
                // The 400 ms delay matches the slide length, so buttons grow from 0.5 to scale 1
                // between 400 and 664 ms; their final scale is 1 whatever it was before.
                tweenSeq.Add(new Tween(btnObj, 264f, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 400f, Easing.Bounce.EaseOut), cancellationToken: ct));
            }

            // A null fadeObjects counts as empty; a GameObject fades its material through a
            // MaterialFade component, a DisplayObject fades its alpha, and other types are
            // ignored.
            foreach (var obj in fadeObjects ?? Enumerable.Empty<object>())
            {
                if (obj is GameObject gameObj)
                {
                    // GetOrAddComponent reuses an existing MaterialFade, so repeated calls do not
                    // stack components.
                    MaterialFade comp = gameObj.GetOrAddComponent<MaterialFade>();
                    comp.Fade = 0;
                    tweenSeq.Add(new Tween(comp, 400f, new TweenProperties(new { Fade = 1f }, 0f, Easing.Quadratic.EaseOut), cancellationToken: ct));
                }
                else if (obj is DisplayObject dispObj)
                {
                    dispObj.Alpha = 0;
                    tweenSeq.Add(new Tween(dispObj, 200f, new TweenProperties(new { Alpha = 1f }, 0f, Easing.Quadratic.EaseOut), cancellationToken: ct));
                }
            }

            // The sequence passes an argument that is ignored; the optional callback runs once all
            // tweens have finished.
            tweenSeq.OnComplete = _ => callback?.Invoke();
            tweenSeq.Play();

            return tweenSeq;
        }

        /// <summary>
        /// Creates the reward bubble at (X, Y) and starts its show animation; with applyOffset the
        /// bubble body shifts while its pointer stays put.
        /// </summary>
        public static ChestContentTooltipBubble CreateRewardToolTip(List<QuantifiedReward> rewards, float X, float Y, bool applyOffset = false)
        {
            var rewardToolTip = new ChestContentTooltipBubble(rewards, X, Y);
            if (applyOffset)
            {
                // Expects the first child to be a MovieClip that holds a child named "tip".
                var tipContainer = (rewardToolTip.GetChildAt(0) as MovieClip);
                var tip = tipContainer.GetChildByName("tip");
                // Example: a 400-wide bubble with a 40-wide tip gives 200-40-16 = 144; the bubble
                // moves 144 left and the tip 144 right inside it, so the tip keeps its screen
                // position.
                float offsetX = rewardToolTip.Width * 0.5f - tip.Width - 16f; //16 is magic number
                rewardToolTip.X -= offsetX;
                tip.X += offsetX;
            }
            rewardToolTip.StartShowAnimation(true);
            return rewardToolTip;
        }

        /// <summary>
        /// Can be used to show some top and bottom UI elements from outside the menu
        /// </summary>
        /// <param name="topObjects"></param>
        /// <param name="bottomObjects"></param>
        /// <param name="callback"></param>
        public static void StartShowAnimation(IEnumerable<DisplayObject> topObjects, IEnumerable<DisplayObject> bottomObjects, Action callback = null, IEnumerable<GameObject> fadeGameObjects = null, TweenCancellationToken ct = null)
        {
            const float animTime = 250f;

            float totalHeight = Root.Instance.LocalViewport.Height * 0.5f;
            var tweenSeq = new TweenSequence();

            foreach (var obj in topObjects)
            {
                // As in the other show overload, the offset is applied first and the tween returns
                // the object to the Y it had on entry.
                obj.Y -= totalHeight;
                obj.Alpha = 0f;
                tweenSeq.Add(new Tween(obj, animTime, new TweenProperties(new { Y = obj.Y + totalHeight, Alpha = 1f }), cancellationToken: ct));
            }

            foreach (var obj in bottomObjects)
            {
                obj.Y += totalHeight;
                obj.Alpha = 0f;
                tweenSeq.Add(new Tween(obj, animTime, new TweenProperties(new { Y = obj.Y - totalHeight, Alpha = 1f }), cancellationToken: ct));
            }

            if (fadeGameObjects != null)
            {
                foreach (var obj in fadeGameObjects)
                {
                    MaterialFade comp = obj.GetOrAddComponent<MaterialFade>();
                    comp.Fade = 0;
                    tweenSeq.Add(new Tween(comp, animTime, new TweenProperties(new { Fade = 1f }), cancellationToken: ct));
                }
            }

            // Enabling input here hides the UICover even when it was shown by the hide animation
            // that came before.
            tweenSeq.OnComplete = (_) => {
                DisableUiInput(false);
                callback?.Invoke();
            };
            tweenSeq.Play(0f);
        }

        /// <summary>
        /// Task wrapper around the callback overload of StartHideAnimation; it completes when the
        /// hide sequence finishes.
        /// </summary>
        public static Task StartHideAnimationTask(IEnumerable<DisplayObject> topObjects, IEnumerable<DisplayObject> bottomObjects, IEnumerable<GameObject> fadeGameObjects = null, TweenCancellationToken ct = null)
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            StartHideAnimation(topObjects, bottomObjects, () =>
            {
                source.TrySetResult(true);
            }, fadeGameObjects, ct);

            return source.Task;
        }

        /// <summary>
        /// Reverses the menu entry animation: buttons shrink first, then top and bottom objects
        /// slide out, then fade objects vanish. Objects stay at their shifted position with alpha
        /// 0, and the show overloads animate back to whatever Y an object has when they are called,
        /// so positions must be restored before showing again.
        /// </summary>
        public static TweenSequence StartHideAnimation(IEnumerable<DisplayObject> topObjects, IEnumerable<DisplayObject> bottomObjects, IEnumerable<DisplayObject> buttonObjects, IEnumerable<object> fadeObjects = null, Action callback = null, TweenCancellationToken ct = null)
        {
            // Count() enumerates buttonObjects once more; any buttons delay the slides by 200 ms.
            float delay = buttonObjects.Count() > 0 ? 200f : 0f;
            var tweenSeq = new TweenSequence();

            foreach (var btnObj in buttonObjects)
            {
                tweenSeq.Add(new Tween(btnObj, 264f, new TweenProperties(new { Alpha = 0f, ScaleX = 0.5f, ScaleY = 0.5f }, 0f, Easing.Quadratic.EaseOut), cancellationToken: ct));
            }

            foreach (var topObj in topObjects)
            {
                tweenSeq.Add(new Tween(topObj, 400f, new TweenProperties(new { Alpha = 0f, Y = topObj.Y - Root.Instance.LocalViewport.Height * 0.25f }, delay, Easing.Quadratic.EaseOut), cancellationToken: ct));
            }

            foreach (var bottomObj in bottomObjects)
            {
                tweenSeq.Add(new Tween(bottomObj, 400f, new TweenProperties(new { Alpha = 0f, Y = bottomObj.Y + Root.Instance.LocalViewport.Height * 0.5f }, delay, Easing.Quadratic.EaseOut), cancellationToken: ct));
            }

            foreach (var obj in fadeObjects ?? Enumerable.Empty<object>())
            {
                if (obj is GameObject gameObj)
                {
                    MaterialFade comp = gameObj.GetOrAddComponent<MaterialFade>();
                    // Fades start 320 ms after the slides: with buttons, material fades run from
                    // 520 to 920 ms and alpha fades from 520 to 720 ms; without buttons they start
                    // at 320 ms.
                    tweenSeq.Add(new Tween(comp, 400f, new TweenProperties(new { Fade = 0f }, delay + 320f, Easing.Quadratic.EaseOut), cancellationToken: ct));
                }
                else if (obj is DisplayObject dispObj)
                {
                    tweenSeq.Add(new Tween(dispObj, 200f, new TweenProperties(new { Alpha = 0f }, delay + 320f, Easing.Quadratic.EaseOut), cancellationToken: ct));
                }
            }

            tweenSeq.OnComplete = _ => callback?.Invoke();
            tweenSeq.Play();

            return tweenSeq;
        }

        /// <summary>
        /// Blocks UI input for the 250 ms half-viewport slide-out and material fade, then unblocks
        /// it before the callback runs.
        /// </summary>
        public static void StartHideAnimation(IEnumerable<DisplayObject> topObjects, IEnumerable<DisplayObject> bottomObjects, Action callback = null, IEnumerable<GameObject> fadeGameObjects = null, TweenCancellationToken ct = null)
        {
            DisableUiInput(true);

            const float animTime = 250f;
            
            float totalHeight = Root.Instance.LocalViewport.Height * 0.5f;
            var tweenSeq = new TweenSequence();

            foreach (var obj in topObjects)
            {
                tweenSeq.Add(new Tween(obj, animTime, new TweenProperties(new { Y = obj.Y - totalHeight, Alpha = 0f }), cancellationToken: ct));
            }

            foreach (var obj in bottomObjects)
            {
                tweenSeq.Add(new Tween(obj, animTime, new TweenProperties(new { Y = obj.Y + totalHeight, Alpha = 0f }), cancellationToken: ct));
            }

            if (fadeGameObjects != null)
            {
                foreach (var obj in fadeGameObjects)
                {
                    MaterialFade comp = obj.GetOrAddComponent<MaterialFade>();
                    tweenSeq.Add(new Tween(comp, animTime, new TweenProperties(new { Fade = 0f }), cancellationToken: ct));
                }
            }

            tweenSeq.OnComplete = (_) => {
                DisableUiInput(false);
                callback?.Invoke();
            };
            tweenSeq.Play();
        }

        /// <summary>
        /// Pushes menu onto the stack with the blur popup behind it; the menu that turns the blur
        /// on also becomes responsible for hiding it when it leaves the stage.
        /// </summary>
        public static async Task PushScreenWithBlurAsync(this UIMenu menu, IEnumerable<DisplayObject> spritesToBlur)
        {
            PopupBlur popupBlur = Root.GetGlobalComponent<PopupBlur>();

            // A blur that is still hiding is awaited first, so Show is not started on top of a
            // hide in progress.
            if (popupBlur.IsBlurStopping)
            {
                await popupBlur.WhenHideComplete();
            }

            // If another menu already shows the blur, no handler is attached here, and the earlier
            // menu's handler keeps control of hiding it.
            if (!popupBlur.IsBlurDisplayed)
            {
                await popupBlur.Show(spritesToBlur);
                menu.RemovedFromStage += OnScreenWithBlurRemoved;
            }
            Root.Instance.MenuStack.Push(menu);

            // Yields once so the caller resumes after the push instead of in the same synchronous
            // step.
            await Task.Yield();
        }

        /// <summary>
        /// Passes null as the sprites to blur on to PopupBlur.Show.
        /// </summary>
        public static async Task PushScreenWithBlurAsync(this UIMenu menu)
        {
            await PushScreenWithBlurAsync(menu, null);
        }

        /// <summary>
        /// Removes the topmost instance of menuType from the stack while leaving the blur up; when
        /// no such menu is on the stack, nothing happens.
        /// </summary>
        public static void RemoveScreenButKeepBlur(Type menuType)
        {
            Menu menu;
            if ((menu = Root.Instance.MenuStack.LastInstanceOf(menuType)) != null)
            {
                if (IsBlurDisplayed)
                {
                    // The handler is detached before removal because removal fires
                    // RemovedFromStage, which would otherwise hide the blur.
                    menu.RemovedFromStage -= OnScreenWithBlurRemoved;
                }
                Root.Instance.MenuStack.Remove(menu);
            }
        }

        /// <summary>
        /// Replaces the top menu with menu behind the blur: if the blur is already shown, only its
        /// hide handler moves to the new menu; otherwise the blur is shown first.
        /// </summary>
        public static async Task SwitchScreenWithBlurAsync(UIMenu menu, IEnumerable<DisplayObject> spritesToBlur)
        {
            if (IsBlurDisplayed)
            {
                // Detaching must come before Switch, which takes the old top menu off the stage
                // and would fire the handler.
                Root.Instance.MenuStack.Top.RemovedFromStage -= OnScreenWithBlurRemoved;
            }
            else
            {
                PopupBlur popupBlur = Root.GetGlobalComponent<PopupBlur>();
                await popupBlur.Show(spritesToBlur);
            }

            // The new menu always receives the handler, so removing it later hides the blur.
            menu.RemovedFromStage += OnScreenWithBlurRemoved;

            Root.Instance.MenuStack.Switch(menu);
        }

        public static async Task SwitchScreenWithBlurAsync(UIMenu menu)
        {
            await SwitchScreenWithBlurAsync(menu, null);
        }

        /// <summary>
        /// Returns a new list on each call, holding the screen, top and two render layers.
        /// </summary>
        public static IEnumerable<DisplayObject> DefaultLayersToHide()
        {
            return new List<DisplayObject>
            {
                Layers.ScreenLayer,
                Layers.TopLayer,
                Layers.BottomRenderLayer,
                Layers.TopRenderLayer
            };
        }

        /// <summary>
        /// Runs once per attachment because it detaches itself first; it then awaits the blur hide
        /// and only after that restores stage mouse input and the UI cover.
        /// </summary>
        public static async void OnScreenWithBlurRemoved(object sender, EventArgs e)
        {
            // The sender must be the UIMenu that raised RemovedFromStage.
            UIMenu menu = sender as UIMenu;
            menu.RemovedFromStage -= OnScreenWithBlurRemoved;

            PopupBlur popupBlur = Root.GetGlobalComponent<PopupBlur>();
            await popupBlur.HideAsync(false);

            Root.Instance.Stage.MouseChildren = true;

            // After a PhotoConfirmation menu closes, the UI cover stays as it is; after any other
            // menu it is hidden.
            if (!(menu is PhotoConfirmation))
            {
                DisableUiInput(false);
            }
        }

        /// <summary>
        /// Puts the pivot at the middle of the current size, so a 200x100 object gets a pivot at
        /// (100, 50).
        /// </summary>
        public static void CenterPivot(DisplayObject mc)
        {
            mc.Pivot = new Vector2(mc.Width * 0.5f, mc.Height * 0.5f);
        }

        /// <summary>
        /// Drives a tint that starts at full strength in the given colour and fades to none over
        /// the duration; the tween animates no properties and only supplies progress to
        /// OnAnimateTint.
        /// </summary>
        public static Tween AnimateTint(DisplayObject mc, float duration = 500f, float delay = 0f, uint color = 0xffffffff)
        {
            var progressEnd = new { };
            var tweenProperties = new TweenProperties(progressEnd, delay);

            var tween = new Tween(mc, duration, tweenProperties)
            {
                OnUpdate  = OnAnimateTint,
                OnStart   = OnAnimateTint,
            };

            // The callbacks receive only this one parameter, so the array carries the tween
            // itself, for its progress, together with the colour.
            tween.OnUpdateParam = tween.OnStartParam = new object[] { tween, color };

            // Start is used here, while the other helpers call Play.
            tween.Start();

            return tween;
        }

        /// <summary>
        /// Converts tween progress into tint strength 1 - ratio: at 0.25 progress the tint is 0.75
        /// and at the end it is 0.
        /// </summary>
        private static void OnAnimateTint(object obj)
        {
            var prms = obj as object[];
            var tween = prms[0] as Tween;
            var color = (uint)prms[1];
            var mc = tween.Target as DisplayObject;
            var progress = 1f - tween.ProgressRatio;
            progress = GameMath.Clamp(progress, 0, 1);

            // At zero strength the colour transform is cleared instead of applying a zero tint.
            if (progress == 0)
            {
                Colorize.ClearColorTransform(mc);
            }
            else
            {
                Colorize.Tint(mc, color, progress);
            }
        }

        /// <summary>
        /// Removes direct BdaeDisplay children only; BdaeDisplays nested deeper in the tree stay.
        /// </summary>
        private static void RemoveBdaeDisplaysFrom(DisplayObjectContainer parent)
        {
            foreach (var bdaeDisplay in parent.Children.OfType<BdaeDisplay>())
            {
                parent.RemoveChild(bdaeDisplay);
            }
        }

        /// <summary>
        /// Asks the DLC manager for the character's mesh template and, in its callback, loads and
        /// binds the object into render, then completes the task and calls continueWith on the
        /// world synchronization context; isPlaceholder from the callback is passed on to
        /// continueWith.
        /// </summary>
        public static Task<GameObject> LoadCharacterAsyncAndContinueWith(MovieClip render, CharacterData character, bool useKeychain = false, float? scale = null, Action<GameObject, bool> continueWith = null, CancellationToken cancellationToken = default, bool isOrtho = false)
        {
            var source = new TaskCompletionSource<GameObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            string filename = character.GetMesh(useKeychain);

            // If TemplateRequired runs this callback more than once, TrySetResult keeps the first
            // object while continueWith is called on each run.
            async void Template_OnLoadFinished(string template, bool isPlaceholder, CancellationToken cancellation)
            {
                RemoveBdaeDisplaysFrom(render);

                var futureObject = Root.Instance.UIComponents.AddGameObjectFromFileAsync(template, null, UIConstants.defaultBdaePos, cancellationToken: cancellation);

                if (!scale.HasValue)
                {
                    // Default scale is the smaller render side divided by 15, e.g. 20 for a
                    // 300x450 render; it is stored in the captured variable, so later callback
                    // runs reuse it.
                    scale = GameMath.Min(render.Size.X, render.Size.Y) / 15f;
                }

                try
                {
                    var gameObject = await futureObject;

                    // This tests the outer token given to the method, not the cancellation
                    // argument handed to the callback.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Camera height is 6 times the scale and the display sits on the render's
                        // bottom edge; fading is turned off for the keychain mesh.
                        var bdaeDisplay = new BdaeDisplay(gameObject, Root.Instance.UIComponents, render)
                        {
                            Ortho = isOrtho,
                            UniformScale = scale.Value,
                            CameraPosY = 6 * scale.Value,
                            Y = render.LocalBounds.Bottom,
                            FadeEnabled = !useKeychain
                        };

                        // Both the task result and continueWith are posted to the world's
                        // synchronization context rather than run on the thread that finished the
                        // load.
                        Game.Utils.SynchronizationContextExtension.Post((SynchronizationContext)Ixtarex.Engine.GameApplication.Instance.World.Context, () =>
                        {
                            source.TrySetResult(gameObject);
                            continueWith?.Invoke(gameObject, isPlaceholder);
                        });
                    }
                    else
                    {
                        // A load that finished after cancellation is disposed on the render
                        // thread; the task source is set only on the success path.
                        gameObject.DisposeOnRenderThread();
                    }
                }
                catch (OperationCanceledException) // Catch exception if load operation is cancelled
                {
                }
                catch (NullReferenceException)
                {
                }
            }

            Game.DlcManager.Instance.TemplateRequired(filename, cancellationToken, Template_OnLoadFinished);

            return source.Task;
        }

        /// <summary>
        /// Loads the location's header image into locationRender, then anchors the bitmap so its
        /// bottom-centre sits on the clip's origin.
        /// </summary>
        public static async Task LoadLocationRenderAsync(MovieClip locationRender, string locationId, CancellationToken cancellationToken)
        {
            var fileName = $"Menus/images/{locationId}/Header.png";
            await LoadPhotoAsync(fileName, locationRender, cancellationToken);
            // Cancellation is checked again because it may arrive after LoadPhotoAsync has
            // returned.
            cancellationToken.ThrowIfCancellationRequested();
            Bitmap bitmap = locationRender.EnumerateAllChildren<Bitmap>().FirstOrDefault();
            if (bitmap != null)
            {
                // A 400x200 bitmap is placed at (-200, -200), so it is horizontally centred and
                // rests on y = 0; when no bitmap was added, nothing moves.
                bitmap.X = -bitmap.Size.X * 0.5f;
                bitmap.Y = -bitmap.Size.Y;
            }
        }

        /// <summary>
        /// load character from mesh template
        /// </summary>
        /// <param name="character">Character data</param>
        /// <returns>create character</returns>
        public static async Task<GameObject> LoadCharacterAsync(DisplayObjectContainer render, CharacterData character, bool useKeychain = false, float? scale = null, CancellationToken cancellationToken = default)
        {
            // Waits until the template is available, then loads it under the mesh filename and
            // shows it only when the object is not null.
            string filename = character.GetMesh(useKeychain);
            await Game.DlcManager.Instance.TemplateRequired(filename, cancellationToken);

            GameObject gameObject = await Root.Instance.UIComponents.AddGameObjectFromFileAsync(filename, null, UIConstants.defaultBdaePos, cancellationToken: cancellationToken);
            if (gameObject != null)
            {
                ShowCharacter(render, gameObject, scale);
            }
            return gameObject;
        }

        /// <summary>
        /// load character from mesh template, without showing it
        /// </summary>
        /// <param name="character">Character data</param>
        /// <returns>create character</returns>
        public static Task<GameObject> LoadCharacterAsync(CharacterData character, bool useKeychain = false, float? scale = null, CancellationToken cancellationToken = default)
        {
            // Completes with the object built from the template passed to the callback, without
            // binding it to any render.
            TaskCompletionSource<GameObject> source = new TaskCompletionSource<GameObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            string filename = character.GetMesh(useKeychain);

            Game.DlcManager.Instance.TemplateRequired(filename, cancellationToken, async (template, isPlaceholder, cancellation) =>
            {
                GameObject characterObject = await Root.Instance.UIComponents.AddGameObjectFromFileAsync(template, null, UIConstants.defaultBdaePos, cancellationToken: cancellation);
                source.TrySetResult(characterObject);
            });

            return source.Task;
        }

        /// <summary>
        /// show loaded character from mesh template
        /// </summary>
        /// <param name="render">display container</param>
        /// <param name="characterObject">Character object</param>
        public static void ShowCharacter(DisplayObjectContainer render, GameObject characterObject, float? scale = null)
        {
            RemoveBdaeDisplaysFrom(render);

            if (!scale.HasValue)
            {
                // Same default as elsewhere: the smaller render side divided by 15.
                scale = GameMath.Min(render.Size.X, render.Size.Y) / 15f;
            }

            BdaeDisplay bdaeDisplay = new BdaeDisplay(characterObject, Root.Instance.UIComponents, render, false)
            {
                Ortho = true,
                UniformScale = scale.Value,
                CameraPosY = 6 * scale.Value,
                Y = render.LocalBounds.Bottom,
                FadeEnabled = true
            };
        }

        /// <summary>
        /// Loads the character mesh synchronously at the default UI position without showing it;
        /// BindCharacterToRender can attach it later.
        /// </summary>
        public static GameObject PreLoadCharacter(CharacterData currentCharacter, bool useKeychain = false)
        {
            string mesh = currentCharacter.GetMesh(useKeychain);
            GameObject characterObj = Root.Instance.UIComponents.AddGameObjectFromFile(mesh, null, UIConstants.defaultBdaePos);
            return characterObj;
        }

        /// <summary>
        /// Uses the same framing as ShowCharacter: scale is the smaller side divided by 15, and the
        /// camera factor 6 is multiplied by that scale inside BindObjectToRender.
        /// </summary>
        public static void BindCharacterToRender(DisplayObjectContainer render, GameObject characterObj)
        {
            BindObjectToRender(render, characterObj, GameMath.Min(render.Size.X, render.Size.Y) / 15f, true, 6f, render.LocalBounds.Bottom);
        }

        /// <summary>
        /// Calls Unbind on each BdaeDisplay child of render; the displays themselves stay as
        /// children.
        /// </summary>
        public static void UnbindObjectFromRender(MovieClip render)
        {
            foreach (BdaeDisplay bdaeDisplay in render.Children.OfType<BdaeDisplay>())
            {
                bdaeDisplay.Unbind(Root.Instance.UIComponents);
            }
        }

        /// <summary>
        /// Places a background template under parent and plays its reward animation over render,
        /// then adds and starts the particle template.
        /// </summary>
        public static void ShowAnimatedReward(string templateName, TemplateBg bgReward, MovieClip render, GameObject parent, bool fromPurchaseSummary = false, float? scale = null)
        {
            bgReward.Scale = Vector3.One;
            bgReward.BgTemplateName = templateName;
            bgReward.gameObject.Parent = parent;
            bgReward.gameObject.LocalPosition = Vector3.Zero;
            GetRewardAnimation getReward = bgReward.gameObject.GetComponent<GetRewardAnimation>();
            Vector2 Offset = Vector2.Zero;
            if (fromPurchaseSummary)
            {
                // Moves the animation left by half the render width plus 30 and up by half its
                // height; a 200x100 render gives (-130, -50).
                Offset = new Vector2(-render.Width * 0.5f - 30f, -render.Height * 0.5f);
            }
            if (scale != null && scale.HasValue)
            {
                getReward.Scale = scale.Value;
            }
            getReward.Apply(render, Offset);
            // Particles are created under the background object and must carry their own
            // GetRewardAnimation component.
            GameObject particles = bgReward.gameObject.AddGameObjectFromFile("Templates/BGRadial/BgRewardParticles.tx");
            particles.GetComponent<GetRewardAnimation>().HandleAnimations();
        }

        /// <summary>
        /// Synchronous loader: gameObject is assigned inside the TemplateRequired callback, so a
        /// value is returned only when that callback runs before TemplateRequired returns.
        /// </summary>
        public static GameObject LoadCharacter(DisplayObjectContainer render, CharacterData character, bool useKeychain = false, float? scale = null)
        {
            string templateFile = character.GetMesh(useKeychain);

            if (!scale.HasValue)
            {
                scale = GameMath.Min(render.Size.X, render.Size.Y) / 15f;
            }

            GameObject gameObject = null;

            Game.DlcManager.Instance.TemplateRequired(templateFile, (template, isPlaceholder, cancellation) =>
            {
                gameObject = LoadTemplate(render, template, scale, true, 6f, render.LocalBounds.Bottom);
            });

            return gameObject;
        }

        /// <summary>
        /// This method will add and display a gameobject to your render container and scale it accordingly, unlike 
        /// LoadTemplate, this method is executed asynchronously
        /// </summary>
        /// <param name="render">DisplayObjectContainer that holds our object</param>
        /// <param name="templateName">Template path</param>
        /// <param name="scale">The value to scale this gameobject (optional, adjust shape to fit the container) Vector4.Zero</param>
        /// <param name="ortho">Perspective or Orthogonal</param>
        /// <param name="cameraY">The movement in the z axis of the camera</param>
        /// <param name="displayObjY">The position of this object relative to the middle of its container</param>
        /// <returns>The gameobject that was added</returns>
        public static async Task<GameObject> LoadTemplateAsync(DisplayObjectContainer render, string templateName, float? scale = null, bool ortho = false, float cameraY = 150f, float displayObjY = 0, CancellationToken cancellationToken = default)
        {
            // Clearing here, before the await, removes the old display while the new object loads;
            // BindObjectToRender clears again after the await.
            RemoveBdaeDisplaysFrom(render);
            
            var gameObject = await Root.Instance.UIComponents.AddGameObjectFromFileAsync(templateName, null, UIConstants.defaultBdaePos, cancellationToken: cancellationToken);
            BindObjectToRender(render, gameObject, scale, ortho, cameraY, displayObjY);
            return gameObject;
        }

        /// <summary>
        /// This method will add and display a gameobject to your render container and scale it accordingly
        /// </summary>
        /// <param name="render">DisplayObjectContainer that holds our object</param>
        /// <param name="templateName">Template path</param>
        /// <param name="scale">The value to scale this gameobject (optional, adjuts shapes to fit the container) Vector4.Zero</param>
        /// <param name="ortho">Perspective or Orthogonal</param>
        /// <param name="cameraY">The movement in the z axis of the camera</param>
        /// <param name="displayObjY">The position of this object relative to the middle of its container</param>
        /// <returns>The gameobject that was added</returns>
        public static GameObject LoadTemplate(this DisplayObjectContainer render, string templateName, float? scale = null, bool ortho = false, float cameraY = 150f, float displayObjY = 0, DisplayAlign displayAlign = DisplayAlign.FIT, bool useRendersStartPosition = true, bool enableFade = false, bool showBehindRender = false)
        {
            // A null name returns null without loading, which is how LoadItem handles an unknown
            // item id.
            if (templateName == null)
            {
                return null;
            }

            Vector3 startPosition = UIConstants.defaultBdaePos;
            if (!useRendersStartPosition)
            {
                // Center of Screen
                startPosition = render.LocalToWorld(Vector2.Zero, 0);
            }

            GameObject gameObject = Root.Instance.UIComponents.AddGameObjectFromFile(templateName, null, startPosition);

            var bdaeDisplay = BindObjectToRender(render, gameObject, scale, ortho, cameraY, displayObjY, displayAlign, showBehindRender);
            // Fading is set after binding, because BindObjectToRender does not set it.
            bdaeDisplay.FadeEnabled = enableFade;
            return gameObject;
        }

        /// <summary>
        /// For an unknown id TryGetValue leaves item null, so a null template name is passed to
        /// LoadTemplateAsync.
        /// </summary>
        public static async Task<GameObject> LoadItemAsync(DisplayObjectContainer render, string itemId, float? scale = null, bool ortho = false, float cameraY = 150f, float displayObjY = 0)
        {
            ItemDataTable itemDataTable = Root.GetGlobalComponent<ItemDataTable>();
            itemDataTable.Items.TryGetValue(itemId, out ItemData item);
            return await LoadTemplateAsync(render, item?.MeshTemplate, scale, ortho, cameraY, displayObjY);
        }

        /// <summary>
        /// For an unknown id a null template name reaches LoadTemplate, which then returns null.
        /// </summary>
        public static GameObject LoadItem(DisplayObjectContainer render, string itemId, float? scale = null, bool ortho = false, float cameraY = 150f, float displayObjY = 0)
        {
            ItemDataTable itemDataTable = Root.GetGlobalComponent<ItemDataTable>();
            itemDataTable.Items.TryGetValue(itemId, out ItemData item);
            return LoadTemplate(render, item?.MeshTemplate, scale, ortho, cameraY, displayObjY);
        }

        /// <summary>
        /// Resolves the scale in this order: the explicit argument, a UIScale component on obj,
        /// then DetermineScale from the mesh bounds, which falls back to 1.
        /// </summary>
        public static BdaeDisplay BindObjectToRender(DisplayObjectContainer render, GameObject obj, float? scale = null, bool ortho = false, float cameraY = 150f, float displayObjY = 0, DisplayAlign displayAlign = DisplayAlign.FIT, bool showBehindRender = false)
        {
            RemoveBdaeDisplaysFrom(render);

            if (!scale.HasValue)
            {
                UIScale overrideScale = obj.GetComponent<UIScale>();
                if (overrideScale != null)
                {
                    scale = obj.GetComponent<UIScale>().Scale;
                }
            }

            if (!scale.HasValue)
            {
                scale = DetermineScale(render, obj, displayAlign);
            }

            BdaeDisplay bdaeDisplay = new BdaeDisplay(obj, obj.Parent, render, showBehindRender)
            {
                Ortho = ortho,
                UniformScale = scale.Value,
                CameraPosY = cameraY * scale.Value,
                Y = displayObjY
            };

            return bdaeDisplay;
        }

        /// <summary>
        /// Scales the union of the local bounding boxes of all active meshes on the X and Y axes
        /// only; with no mesh component the scale is 1.
        /// </summary>
        public static float DetermineScale(DisplayObject render, GameObject obj, DisplayAlign displayAlign)
        {
            float? scale = null;
            var meshComponents = obj.AllActiveComponents.OfType<MeshComponent>();
            if (meshComponents.Any())
            {
                var meshBox = meshComponents.Select((mesh) => mesh.LocalBoundingBox).Aggregate((leftBox, rightBox) => AxisBox3.Union(leftBox, rightBox));

                switch (displayAlign)
                {
                    case DisplayAlign.FIT:
                        // FIT makes the whole box fit the render: a 300x600 render with a 10x40
                        // extent gives min(30, 15) = 15.
                        scale = GameMath.Min(render.Size.X / meshBox.Extent.X, render.Size.Y / meshBox.Extent.Y);
                        break;

                    case DisplayAlign.STRETCH:
                        // STRETCH covers the stage instead, allowing for the render's own scale: a
                        // 1080x1920 viewport, a 10x20 extent and render scale 1 give max(108, 96)
                        // = 108.
                        scale = GameMath.Max(render.Stage.LocalViewportSize.X / (meshBox.Extent.X * render.ScaleX), render.Stage.LocalViewportSize.Y / (meshBox.Extent.Y * render.ScaleY));
                        break;
                }
            }

            if (!scale.HasValue)
            {
                scale = 1f;
            }

            return scale.Value;
        }

        /// <summary>
        /// Creates a movie clip by type name from the UserInterface.MovieClips namespace, adds it
        /// at Position, and removes it from Parent when its last frame plays; an unknown name
        /// returns null.
        /// </summary>
        public static MovieClip ShowEffect(string EffectName, DisplayObjectContainer Parent, Vector2 Position = new Vector2())
        {
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and the core library.
            Type type = Type.GetType("UserInterface.MovieClips." + EffectName);
            MovieClip fx = null;
            if (type != null)
            {
                fx = Activator.CreateInstance(type) as MovieClip;
                fx.Name = EffectName;
                fx.X = Position.X;
                fx.Y = Position.Y;
                Parent.AddChild(fx);
                fx.AddFrameScript(fx.TotalFrames - 1, (movie) => { Parent.RemoveChild(fx); });
            }
            return fx;
        }

        /// <summary>
        /// Show an icon (display object) according to the passed in reward
        /// </summary>
        /// <param name="reward"></param>
        /// <param name="icon"></param>
        /// <param name="scale"></param>
        /// <param name="useStencilTest"></param>
        public static object ShowReward(string reward, MovieClip icon, float? scale = null, bool useStencilTest = false)
        {
            IReward parsedReward = Root.GetGlobalComponent<RewardFacade>().Parse(reward);
            return ShowReward(parsedReward, icon, scale, useStencilTest);
        }

        /// <summary>
        /// Shows a 2D frame for currencies, boosters, infinite lives, bundles and avatars and
        /// returns icon; characters and inventory items go to the "render" frame with a 3D object,
        /// and that object is returned instead. Callers must check the type of the result.
        /// </summary>
        public static object ShowReward(IReward reward, MovieClip icon, float? scale = null, bool useStencilTest = false)
        {
            RemoveBdaeDisplaysFrom(icon);

            if (reward is Currency c)
            {
                // Frame labels come from the enum names, so each currency or booster type needs a
                // frame with a matching label.
                icon.GotoAndStop(c.Type.ToString());
            }
            else if (reward is Booster b)
            {
                icon.GotoAndStop(b.Type.ToString());
            }
            else if (reward is Game.Components.LifeManager.InfiniteLivesItemTimeData)
            {
                // Infinite TLE lives get their own frame; all other infinite-lives types share
                // one.
                if ((reward as Game.Components.LifeManager.InfiniteLivesItemTimeData).Type == CurrencyType.INFINITE_TLE_LIVES)
                {
                    icon.GotoAndStop("infiniteTLELife");
                }
                else
                {
                    icon.GotoAndStop("infiniteLivesItemTimeData");
                }
            }
            else if (reward is Bundle)
            {
                icon.GotoAndStop("Bundle");
            }
            else if (reward is AvatarData avatar)
            {
                icon.GotoAndStop("Avatar");
                var innerAvatar = icon.GetChildByName("iconAvatar") as IconAvatar;
                // Avatar images are read from Menus/images/Avatars using the avatar's file name.
                innerAvatar.SetIconPath($"Menus/images/Avatars/{avatar.FileName}");
            }
            else
            {
                // Any other reward type also lands on the "render" frame; if it is neither a
                // character nor an inventory item, icon is returned with no 3D object.
                icon.GotoAndStop("render");
                switch (reward)
                {
                    case CharacterData character:
                        // LoadCharacter can return null when the template is not ready
                        // synchronously, so the calls below allow for null.
                        var characterObject = LoadCharacter(icon, character, scale: scale);
                        if (useStencilTest)
                        {
                            characterObject?.UseStencilTest();
                        }
                        var controller = characterObject?.GetComponent<CharacterAnimationController>();
                        controller?.DisableAnimatorWithClip("pose_neutral");
                        return characterObject;

                    case IInventoryItem item:
                        GameObject itemObject = LoadItem(icon, item.Id, scale);
                        if (useStencilTest)
                        {
                            itemObject.UseStencilTest();
                        }
                        return itemObject;
                }
            }
            return icon;
        }

        /// <summary>
        /// Replaces any bitmaps found under render with the image at path: an explicit size wins,
        /// otherwise the image is scaled to fit the render while keeping its proportions. Returns
        /// false and reports false to onComplete when the path is null or the file is missing.
        /// </summary>
        public static async Task<bool> LoadPhotoAsync(string path, MovieClip render, CancellationToken cancellationToken = default, Vector2? bitmapSize = null, Action<bool> onComplete = null)
        {
            render.EnumerateAllChildren<Bitmap>().ForEach(child => render.RemoveChild(child));

            if (path != null && GlfStream.Exists(path))
            {
                var bitmapData = await BitmapData.FromFileAsync(path);
                // Cancellation after the read throws before the bitmap is created, and onComplete
                // is not called in that case.
                cancellationToken.ThrowIfCancellationRequested();
                Bitmap bitmap = new Bitmap(bitmapData, true);

                if (bitmapSize.HasValue)
                {
                    bitmap.Size = bitmapSize.Value;
                }
                else if (render.LocalBounds.IsValid)
                {
                    // Example: a 200x100 render and a 400x400 image give min(0.5, 0.25) = 0.25, so
                    // the image becomes 100x100.
                    var scale = GameMath.Min(render.Size.X / bitmap.Width, render.Size.Y / bitmap.Height);
                    bitmap.Size *= scale;
                }

                // Without a stage the bitmap is disposed and the load counts as failed.
                if (Root.Instance.Stage != null)
                {
                    render.AddChild(bitmap);
                    onComplete?.Invoke(true);
                    return true;
                }
                else
                {
                    bitmap.Dispose();
                }
            }
            onComplete?.Invoke(false);
            return false;
        }

        /// <summary>
        /// Synchronous version of LoadPhotoAsync with the same sizing and stage rules, but with no
        /// cancellation and no callback.
        /// </summary>
        public static bool LoadPhoto(string path, MovieClip render, Vector2? bitmapSize = null)
        {
            render.EnumerateAllChildren<Bitmap>().ForEach(child => render.RemoveChild(child));

            if (path != null && GlfStream.Exists(path))
            {
                var bitmapData = BitmapData.FromFile(path);
                Bitmap bitmap = new Bitmap(bitmapData, true);

                if (bitmapSize.HasValue)
                {
                    bitmap.Size = bitmapSize.Value;
                }
                else if (render.LocalBounds.IsValid)
                {
                    var scale = GameMath.Min(render.Size.X / bitmap.Width, render.Size.Y / bitmap.Height);
                    bitmap.Size *= scale;
                }

                if (Root.Instance.Stage != null)
                {
                    render.AddChild(bitmap);
                    return true;
                }
                else
                {
                    bitmap.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards the check to GaiaHandler.
        /// </summary>
        public static bool IsIrisAssetExists(string assetName, bool archivedContent = false)
        {
            return GaiaHandler.IsIrisAssetExists(assetName, archivedContent);
        }

        //Used by user generated content
        public static async Task<bool> LoadIrisAssetAsync(string assetName, MovieClip render, CancellationToken cancellationToken = default, bool archivedContent = false, Action<bool> onComplete = null)
        {
            string path = GaiaAsync.GetIrisAssetsPath(assetName, archivedContent);
            // Only a negative result is invalidated, so the existence check inside LoadPhotoAsync
            // runs against a cleared cache entry.
            if (!GlfStream.Exists(path))
            {
                //Content might have been copied from a gaia zip file during this game session
                GlfStream.InvalidateExistsCache(path);
            }
            return await LoadPhotoAsync(path, render, cancellationToken, null, onComplete);
        }

        /// <summary>
        /// Takes object so it can be passed directly as a callback parameter; anything that is not
        /// a DisplayObject is ignored, and a DisplayObject is detached from its parent before being
        /// disposed.
        /// </summary>
        public static void KillDisplayObject(object param)
        {
            if (param is DisplayObject dispObj)
            {
                dispObj.Parent?.RemoveChild(dispObj);
                dispObj.Dispose();
            }
        }

        /// <summary>
        /// Walks from the stage through child names in order, so "hud.btnPause" looks up hud and
        /// then btnPause; a missing name gives null and ends the walk.
        /// </summary>
        private static DisplayObject GetDisplayObjectByPath(string[] names)
        {
            DisplayObject dispObj = Root.Instance.Stage as DisplayObject;
            foreach (var name in names)
            {
                if (dispObj == null)
                {
                    break;
                }
                dispObj = (dispObj as DisplayObjectContainer).GetChildByName(name);
            }

            return dispObj;
        }

        /// <summary>
        /// Resolves a key to an objective target in the in-game HUD, matching either the target's
        /// own key or a tag from the tile collection tag table. Returns null when no IngameHUD is
        /// on the menu stack or nothing matches.
        /// </summary>
        private static DisplayObject GetDisplayObjectByKey(string key)
        {
            DisplayObject dispObj = null;
            var ingameMenu = Root.Instance.MenuStack.OfType<IngameHUD>().FirstOrDefault();
            if (ingameMenu != null)  // Objective is from an ingame menu
            {
                var tileCollectionTags = Root.GetGlobalComponent<TileConnectionDataTable>().TileCollectionTags;

                bool IsKeyObjective(KeyValuePair<string, MovieClip> obj) => 
                    obj.Key == key || tileCollectionTags.TryGetValue(obj.Key, out TileCollectionTags tags) && tags.Tags.Contains(key);

                KeyValuePair<string, MovieClip> tilePair = ingameMenu.ObjectiveTargets.FirstOrDefault(IsKeyObjective);
                // Prefers the target's "icon" child; the default pair's null Value makes a miss
                // return null.
                dispObj = tilePair.Value?.GetChildByName("icon") ?? tilePair.Value;
            }
            return dispObj;
        }

        /// <summary>
        /// A path with a dot is looked up by name from the stage; a single segment is treated as an
        /// objective key.
        /// </summary>
        private static DisplayObject GetDisplayObject(string path)
        {
            string[] names = path.Split('.');
            if (names.Count() > 1)
            {
                return GetDisplayObjectByPath(names);
            }
            else
            {
                return GetDisplayObjectByKey(path);
            }
        }

        /// <summary>
        /// Reports the object's translation converted from its parent's space to world space at
        /// depth 0, or null when not found; result is invoked synchronously.
        /// </summary>
        public static void GetDisplayObjectPosition(string path, Action<Vector3?> result)
        {
            Vector3? position = null;
            DisplayObject dispObj = GetDisplayObject(path);
            if (dispObj != null)
            {
                position = dispObj.Parent.LocalToWorld(new Vector2(dispObj.Translation), 0);
            }
            result?.Invoke(position);
        }

        /// <summary>
        /// When blockerID is omitted, CallerFilePath fills it with the calling source file path,
        /// which identifies the blocker.
        /// </summary>
        public static InputBlockScope BlockInput(object userData = null, [CallerFilePath] string blockerID = null)
        {
            return Root.Instance.InputBlocker.BlockInput(userData, blockerID);
        }

        /// <summary>
        /// Fire-and-forget: the cover is shown now and hidden after the delay, without the caller
        /// waiting.
        /// </summary>
        public static async void DisableUiInputAndEnableAfter(int milliseconds = 1000)
        {
            DisableUiInput(true);
            await Task.Delay(milliseconds);
            DisableUiInput(false);
        }

        /// <summary>
        /// Hides or shows the cover layer through DisableUiInputInternal.
        /// </summary>
        public static void DisableUiInput(bool disabled = true, string name = null)
        {
            DisableUiInputInternal(disabled, $"{disabled}");
        }

        static void DisableUiInputInternal(bool disabled, string message)
        {
            // The cover's visibility is a single flag, not a count, so the last call wins and one
            // caller's enable undoes another caller's disable.
            Layers.UICover.Visible = disabled;
        }

        /// <summary>
        /// Chooses the badge text by promotion type: both promotions show the combo discount, an
        /// amount promotion alone shows the bonus percent, a price promotion alone shows the
        /// reduction, and no promotion clears the text. Values are rounded to whole numbers, e.g.
        /// 33.4 becomes 33.
        /// </summary>
        public static void SetupIAPBadgeText(this Textfield textPercent, IapStoreItem storeItem)
        {
            if (storeItem.HasAmountPromotion)
            {
                if (storeItem.HasPricePromotion)
                {
                    textPercent.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.IAPBadgeCombo", GameMath.RoundInt((float)storeItem.ComboDiscount));
                }
                else
                {
                    textPercent.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.IAPBadgeAmount", GameMath.RoundInt((float)storeItem.BonusAmountPercent));
                }
            }
            else if (storeItem.HasPricePromotion)
            {
                textPercent.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.IAPBadgePrice", GameMath.RoundInt((float)storeItem.ReductionPercent));
            }
            else
            {
                textPercent.HtmlText = "";
            }
        }

        /// <summary>
        /// Renders the reward into the shared Root.Instance.IconDisplay, at scale 12 for characters
        /// and 1.4 otherwise, and then draws that clip into bitmapData. Each call overwrites what
        /// the shared display showed before.
        /// </summary>
        public static void FillBitmapData(BitmapData bitmapData, IReward reward)
        {
            FlashTools.ShowReward(reward as IReward, Root.Instance.IconDisplay, reward is CharacterData ? 12f : 1.4f, false);
            float parentWidth = Root.Instance.IconDisplay.Width;
            float parentHeight = Root.Instance.IconDisplay.Height;
            float rescaleX = bitmapData.Width / parentWidth;
            float rescaleY = bitmapData.Height / parentHeight;
            // The translation moves the display's local bounds origin to zero, and the scale
            // stretches it to the bitmap on each axis separately: a 100x50 display into a 200x200
            // bitmap scales by 2 and 4.
            Matrix mat = Matrix.TranslationMatrix(new Vector3(-Root.Instance.IconDisplay.LocalBounds.X, -Root.Instance.IconDisplay.LocalBounds.Y, 0)) * Matrix.ScaleMatrix(new Vector3(rescaleX, rescaleY, 1f));
            bitmapData.Draw(Root.Instance.IconDisplay, mat);
        }

        /// <summary>
        /// Replaces all of the container's children with a nine-slice background that covers the
        /// area those children took up.
        /// </summary>
        public static void CreateNineSliceBg(DisplayObjectContainer container, NineSliceBgTemplates template = NineSliceBgTemplates.Default)
        {
            // The bounds are measured before the children are removed, so the current content sets
            // the size of the background.
            var rect = container.GetBounds(container);
            container.RemoveAllChildren();

            string type;
            float tl = 88f;
            float tr = 88f;
            float bl = 88f;
            float br = 88f;

            switch (template)
            {
                case NineSliceBgTemplates.TaskListStory:
                    type = "Menus/images/BgNineSliceDark.png";
                    break;

                case NineSliceBgTemplates.DailyLoginLuggage:
                    type = "Menus/images/DailyLoginNineSlice.png";
                    // This template uses 192-unit corners; every other template keeps 88.
                    tl = tr = bl = br = 192f;
                    break;

                default:
                    type = "Menus/images/BgNineSlice.png";
                    break;
            }

            // Corner sizes are passed in the order bl, tr, br, tl.
            var NineSlice = new NineSliceSprite(type, rect.Width, rect.Height, bl, tr, br, tl);
            NineSlice.X = rect.Left;
            NineSlice.Y = rect.Top;
            container.AddChild(NineSlice);
        }

        /// <summary>
        /// Uppercases only the text outside markup tags and copies the tags unchanged, so
        /// "&lt;b&gt;hello&lt;/b&gt; world" becomes "&lt;b&gt;HELLO&lt;/b&gt; WORLD". A '&lt;' with
        /// no closing '&gt;' is copied as is, together with everything after it.
        /// </summary>
        public static string ToUppercase(string s)
        {
            string Upper(string text)
            {
                // For Turkish, dotted i and dotless ı are first mapped to their uppercase forms İ
                // and I.
                if (Root.Instance.Localization.Language.LanguageCode == "tr")
                {
                    text = text.Replace('i', 'İ');
                    text = text.Replace('ı', 'I');
                }
                return text.ToUpper();
            }

            string newText = string.Empty;
            int startingIndex = s.IndexOf('<');

            if (startingIndex < 0)
            {
                newText = Upper(s);
            }
            else
            {
                // The text before the first tag is uppercased first; the loop then alternates
                // between copying a tag and uppercasing the text that follows it.
                newText = Upper(s.Substring(0, startingIndex));

                while (startingIndex >= 0)
                {
                    var tagEnd = s.IndexOf('>', startingIndex);

                    if (tagEnd < 0)
                    {
                        newText += s.Substring(startingIndex);
                        break;
                    }
                    else
                    {
                        newText += s.Substring(startingIndex, tagEnd - startingIndex + 1);
                    }

                    // A tag that ends the string leaves nothing more to process.
                    if (tagEnd == s.Length - 1)
                    {
                        break;
                    }

                    // The search starts at the '>' just found, which cannot match '<', so the next
                    // tag is found after it.
                    startingIndex = s.IndexOf('<', tagEnd);

                    if (startingIndex < 0)
                    {
                        newText += Upper(s.Substring(tagEnd + 1));
                    }
                    else
                    {
                        newText += Upper(s.Substring(tagEnd + 1, startingIndex - tagEnd - 1));
                    }
                }
            }

            return newText;
        }

        /// <summary>
        /// Infinite lives show their duration built from minutes, gold shows a plain formatted
        /// number, and any other reward uses the "common.MultiplyAmount" format with the amount.
        /// </summary>
        public static void SetQuantifiedRewardAmount(this Textfield textAmount, QuantifiedReward item)
        {
            if (item.Reward is Game.Components.LifeManager.InfiniteLivesItemTimeData infItem)
            {
                var duration = Time.FromMinutes(infItem.Minutes);
                textAmount.HtmlText = Root.Instance.Localization.FormatDuration(duration, 2);
            }
            else if (item.Reward is Currency c && c.Type == CurrencyType.Gold)
            {
                textAmount.HtmlText = Root.Instance.Localization.FormatNumber(item.Amount);
            }
            else
            {
                textAmount.HtmlText = Root.Instance.Localization.FormatString((LocId)"common.MultiplyAmount", item.Amount);
            }
        }

        /// <summary>
        /// Same choice as SetQuantifiedRewardAmount, with the reward and amount given separately.
        /// </summary>
        public static void SetRewardAmount(Textfield textAmount, IReward reward, int amount)
        {
            if (reward is Game.Components.LifeManager.InfiniteLivesItemTimeData infItem)
            {
                var duration = Time.FromMinutes(infItem.Minutes);
                textAmount.HtmlText = Root.Instance.Localization.FormatDuration(duration, 2);
            }
            else if (reward is Currency c && c.Type == CurrencyType.Gold)
            {
                textAmount.HtmlText = Root.Instance.Localization.FormatNumber(amount);
            }
            else
            {
                textAmount.HtmlText = Root.Instance.Localization.FormatString((LocId)"common.MultiplyAmount", amount);
            }
        }

        /// <summary>
        /// Used by DetermineScale: FIT keeps the mesh inside the render, while STRETCH scales it to
        /// cover the stage viewport.
        /// </summary>
        public enum DisplayAlign
        {
            STRETCH,
            FIT,
        }
    }
}
