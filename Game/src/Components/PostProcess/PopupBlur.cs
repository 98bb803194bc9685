/*
 * Blurs the main view behind a popup by capturing one frame, fading a separable Gaussian blur in
 * over it, then holding the blurred image until hidden, when it fades back to the live scene.
 * Show, Hide and HideAsync only set blurState; OnBeforeRender turns that request into a drawState
 * and starts the Amount tween, PostProcess draws according to drawState, and OnPostRender advances
 * drawState once the capture is taken or the tween reaches its end. Changes to Amount rebuild the
 * blur kernels. Show and hide tasks are TaskCompletionSources completed by these render callbacks,
 * and the given sprites stay hidden while the blur covers them.
 */
namespace Game.Components.PostProcess
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.Util;
    using Math = System.Math;

    [KeepInHeadlessMode(false)]
    [Component("Graphics/Post Process/Popup Blur", false)]
    public class PopupBlur : Component, IPostProcess, IDisposable
    {
        /// <summary>
        /// No render layer is reported while idle; otherwise the effect is placed on the background
        /// layer.
        /// </summary>
        public string RenderLayer => drawState == DrawState.None ? "" : global::Ixtarex.Engine.World.RenderLayer.Background.ToString();
        public bool PostProcessEnabled => blurState != BlurState.Stopped;
        /// <summary>
        /// Only the fade-in needs two passes, one per blur direction; every other draw state draws
        /// in a single pass.
        /// </summary>
        public int PostProcessPassCount =>
            drawState == DrawState.TweenIn
                ? 2
                : 1;

        public float SigmaHorizontal
        {
            get => sigmaHorizontal;
            // Setting the same value is a no-op; any change rebuilds both kernels, since
            // UpdateFilters always recomputes them together.
            set
            {
                if (value == sigmaHorizontal)
                {
                    return;
                }

                sigmaHorizontal = value;
                UpdateFilters();
            }
        }

        public float SigmaVertical
        {
            get => sigmaVertical;
            set
            {
                if (value == sigmaVertical)
                {
                    return;
                }

                sigmaVertical = value;
                UpdateFilters();
            }
        }

        /// <summary>
        /// Blur strength from 0 to 1, driven by the tween; it scales both sigmas, so Amount 0.5
        /// with the default horizontal sigma 2 gives an effective sigma of 1.
        /// </summary>
        public float Amount
        {
            get => amount;
            set
            {
                // The value is clamped before the comparison, so setting 1.5 while already at 1
                // changes nothing.
                var newAmount = Ixtarex.Engine.GameMath.Clamp(value, 0.0f, 1.0f);
                if (newAmount == amount)
                {
                    return;
                }

                amount = newAmount;
                UpdateFilters();
            }
        }

        public int TweenDurationMilliseconds { get; set; } = 300;

        /// <summary>
        /// Full kernel width in taps; only the center and one side are stored, so each array holds
        /// (15 + 1) / 2 = 8 weights.
        /// </summary>
        public const int FilterKernelSize = 15;
        private const string kFilterKernelParameterName = "filterKernel";

        private float sigmaHorizontal = 2.0f;
        private float sigmaVertical = 1.0f;
        private float amount = 0.0f;

        /// <summary>
        /// Half kernels: index 0 is the center weight and each later entry stands for a pair of
        /// mirrored taps when the kernel is normalized.
        /// </summary>
        private readonly float[] blurHFilter;
        private readonly float[] blurVFilter;

        private Material blurHMaterial;
        private Material blurVMaterial;
        private Material passThroughMaterial;
        private Material mixMaterial;

        /// <summary>
        /// Cancels the running Amount tween; replaced each time a new tween starts.
        /// </summary>
        private TweenCancellationToken blurTweenCancellation;
        private TaskCompletionSource<bool> showTaskCompletionSource;
        private TaskCompletionSource<bool> hideTaskCompletionSource;
        /// <summary>
        /// blurState holds the lifecycle requested by Show and Hide, while drawState is what the
        /// render callbacks actually draw; they advance only on main-view frames.
        /// </summary>
        private DrawState drawState = DrawState.None;

        private BlurState blurState = BlurState.Stopped;

        /// <summary>
        /// initialScreenshot keeps the frame captured when the blur starts; blurredScreenshot holds
        /// the latest blurred result, shown while frozen and mixed during fade-out. Both are
        /// created on demand in OnBeforeRender and released once the blur stops.
        /// </summary>
        private RenderTarget initialScreenshot;
        private RenderTarget blurredScreenshot;

        /// <summary>
        /// These sprites are hidden once the capture is taken and made visible again when the blur
        /// ends.
        /// </summary>
        private IEnumerable<global::Ixtarex.Engine.UI.Flash.Display.DisplayObject> spritesToBlur;

        public bool ForceUseTargetDepth => false;

        public bool IsBlurDisplayed => blurState != BlurState.Stopped;

        public bool IsBlurStopping =>
            blurState == BlurState.Stopping || blurState == BlurState.StopImmediate;

        public PopupBlur()
        {
            blurHMaterial = Material.FromFile("PostProcess/GaussianBlur.bdae", "BlurHorizontal");
            blurVMaterial = Material.FromFile("PostProcess/GaussianBlur.bdae", "BlurVertical");
            passThroughMaterial = Material.FromFile(
                "PostProcess/PassThrough.bdae",
                "PassThrough"
            );
            mixMaterial = Material.FromFile(
                "PostProcess/TextureBlend.bdae",
                "Add"
            );

            blurHFilter = new float[(FilterKernelSize + 1) / 2];
            blurVFilter = new float[(FilterKernelSize + 1) / 2];
            // Uploads kernels right away so the blur materials hold valid weights before the first
            // frame; at Amount 0 both sigmas sit at the 0.001 floor.
            UpdateFilters();
        }

        public void Dispose()
        {
            // Material and render target releases run on the render context, and the call waits
            // until they finish.
            GameApplication.Instance.RenderContext.Run(
                () =>
                {
                    if (blurHMaterial != null)
                    {
                        blurHMaterial.Dispose();
                        blurHMaterial = null;
                    }

                    if (blurVMaterial != null)
                    {
                        blurVMaterial.Dispose();
                        blurVMaterial = null;
                    }

                    if (passThroughMaterial != null)
                    {
                        passThroughMaterial.Dispose();
                        passThroughMaterial = null;
                    }

                    if (mixMaterial != null)
                    {
                        mixMaterial.Dispose();
                        mixMaterial = null;
                    }

                    initialScreenshot?.Dispose();
                    initialScreenshot = null;

                    blurredScreenshot?.Dispose();
                    blurredScreenshot = null;
                },
                SynchronizationContextRunOption.Wait
            );

            spritesToBlur = null;
        }

        private void UpdateFilters()
        {
            // Kernels are not rebuilt while fading out or frozen, since those states draw the
            // stored blurredScreenshot instead of running the blur materials.
            if (drawState != DrawState.TweenOut && drawState != DrawState.Frozen)
            {
                // Sigma scales with Amount and is floored at 0.001 so x / sigma in the Gaussian
                // never divides by zero; at that floor the kernel is in effect a single center
                // tap.
                ComputeGaussianFilter1D(
                    Math.Max(0.001f, (float)SigmaHorizontal * Amount),
                    blurHFilter
                );
                ComputeGaussianFilter1D(
                    Math.Max(0.001f, (float)SigmaVertical * Amount),
                    blurVFilter
                );

                blurHMaterial.GetParameter(kFilterKernelParameterName).SetValue(blurHFilter);
                blurVMaterial.GetParameter(kFilterKernelParameterName).SetValue(blurVFilter);
            }
        }

        public async Task Show(IEnumerable<global::Ixtarex.Engine.UI.Flash.Display.DisplayObject> spritesToBlur)
        {
            // A fade-out already underway gets a hide task if it has none, so this call can wait
            // for it to finish before starting over.
            if (blurState == BlurState.Stopping)
            {
                hideTaskCompletionSource ??= new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously
                );
            }

            if (IsBlurDisplayed && hideTaskCompletionSource != null)
            {
                await hideTaskCompletionSource.Task;
            }

            // The returned task completes only after a main-view frame has been captured, or at
            // once if a hide is processed before the capture.
            this.spritesToBlur = spritesToBlur;
            blurState = BlurState.Started;
            showTaskCompletionSource = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously
            );
            await showTaskCompletionSource.Task;
        }

        /// <summary>
        /// Only sets the request; the state change happens in the next main-view OnBeforeRender. No
        /// task is created here, so WhenHideComplete may not reflect this hide.
        /// </summary>
        public void Hide(bool immediate = false)
        {
            blurState = immediate ? BlurState.StopImmediate : BlurState.Stopping;
        }

        public Task HideAsync(bool immediate = false)
        {
            // The task source is set before the request so the render callback that finishes the
            // hide can complete it.
            hideTaskCompletionSource = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously
            );
            Hide(immediate);

            return hideTaskCompletionSource.Task;
        }

        public Task WhenHideComplete()
        {
            // With no pending hide the task is already complete, so callers never wait on a hide
            // that is not tracked.
            return hideTaskCompletionSource?.Task ?? Task.CompletedTask;
        }

        public Task WhenShowComplete()
        {
            return showTaskCompletionSource?.Task ?? Task.CompletedTask;
        }

        public override void OnBeforeRender(global::Ixtarex.Engine.RenderInfo renderInfo)
        {
            // we only support post-process for the main view
            if (!renderInfo.IsMainView)
            {
                return;
            }

            switch (blurState)
            {
                // Starting from idle first captures a frame; starting during a fade-out reverses
                // it without a new capture, blurring the earlier initialScreenshot again.
                case BlurState.Started:
                {
                    switch (drawState)
                    {
                        case DrawState.None:
                            drawState = DrawState.InitialScreenshot;
                            UpdateBlurTween(1.0f);
                            break;
                        case DrawState.TweenOut:
                            drawState = DrawState.TweenIn;
                            UpdateBlurTween(1.0f);
                            break;
                    }

                    break;
                }
                case BlurState.Stopping:
                {
                    switch (drawState)
                    {
                        // Hiding before the capture frame was drawn simply drops the capture. The
                        // blur stops at once and any pending show or hide task is completed.
                        case DrawState.InitialScreenshot:
                        case DrawState.None:
                            blurState = BlurState.Stopped;
                            drawState = DrawState.None;
                            blurTweenCancellation?.Invoke(false);
                            blurTweenCancellation = null;
                            spritesToBlur = null;
                            showTaskCompletionSource?.SetResult(true);
                            showTaskCompletionSource = null;
                            hideTaskCompletionSource?.SetResult(true);
                            hideTaskCompletionSource = null;
                            break;
                        // A blur that is fading in or frozen fades out from whatever Amount it has
                        // reached.
                        case DrawState.TweenIn:
                        case DrawState.Frozen:
                            drawState = DrawState.TweenOut;
                            UpdateBlurTween(0f);
                            break;
                    }

                    break;
                }
                // Ends the blur on this frame without fading and restores sprite visibility.
                case BlurState.StopImmediate:
                {
                    blurState = BlurState.Stopped;
                    drawState = DrawState.None;

                    blurTweenCancellation?.Invoke(false);
                    blurTweenCancellation = null;

                    // Going through the setter recomputes the kernels for Amount 0.
                    Amount = 0;

                    spritesToBlur?.ForEach(l => l.Visible = true);
                    spritesToBlur = null;

                    break;
                }
            }

            // Render targets take the screen size at the time they are first needed and are kept
            // until the blur stops; once stopped, Amount is reset and both targets are released.
            if (blurState != BlurState.Stopped)
            {
                initialScreenshot ??= new RenderTarget(
                    RenderTarget.ScreenRenderTarget.Width,
                    RenderTarget.ScreenRenderTarget.Height,
                    Ixtarex.Engine.PixelFormat.RGBA,
                    DepthFormat.Depth24Stencil8,
                    RenderTargetOptions.None,
                    "PopupBlur-initialScreenshot"
                );
                blurredScreenshot ??= new RenderTarget(
                    RenderTarget.ScreenRenderTarget.Width,
                    RenderTarget.ScreenRenderTarget.Height,
                    Ixtarex.Engine.PixelFormat.RGBA,
                    DepthFormat.Depth24Stencil8,
                    RenderTargetOptions.None,
                    "PopupBlur-blurredScreenshot"
                );
            }
            else
            {
                Amount = 0f;
                initialScreenshot?.Dispose();
                initialScreenshot = null;
                blurredScreenshot?.Dispose();
                blurredScreenshot = null;
            }
        }

        /// <summary>
        /// Runs after the frame is drawn, so a state change here affects drawing from the next
        /// frame on.
        /// </summary>
        public override void OnPostRender(global::Ixtarex.Engine.RenderInfo renderInfo)
        {
            // we only support post-process for the main view
            if (!renderInfo.IsMainView)
            {
                return;
            }

            switch (drawState)
            {
                // The capture was taken in this frame's PostProcess, so the live sprites can now
                // be hidden and the show task can finish.
                case DrawState.InitialScreenshot:
                    drawState = DrawState.TweenIn;
                    spritesToBlur?.ForEach(l => l.Visible = false);
                    showTaskCompletionSource?.SetResult(true);
                    showTaskCompletionSource = null;
                    break;
                case DrawState.TweenIn:
                    // Freezes once the tween reaches full strength, after which the stored
                    // blurredScreenshot is redrawn every frame.
                    if (Amount >= 1.0f)
                    {
                        drawState = DrawState.Frozen;
                    }

                    break;
                case DrawState.TweenOut:
                {
                    // The fade-out ends only when the tween has driven Amount to 0; then the
                    // sprites reappear and the hide task completes.
                    if (Amount <= 0.0f)
                    {
                        blurState = BlurState.Stopped;
                        drawState = DrawState.None;

                        spritesToBlur?.ForEach(l => l.Visible = true);
                        spritesToBlur = null;

                        hideTaskCompletionSource?.SetResult(true);
                        hideTaskCompletionSource = null;
                    }

                    break;
                }
            }
        }

        private void UpdateBlurTween(float tweenTarget)
        {
            // Any running tween is cancelled first so two tweens never drive Amount at once; if
            // Amount already equals the target, no tween starts and the end checks in OnPostRender
            // can pass on the next frame.
            blurTweenCancellation?.Invoke(false);
            blurTweenCancellation = null;

            if (Amount == tweenTarget)
            {
                return;
            }

            // Animates Amount to the target over TweenDurationMilliseconds with quadratic
            // ease-out.
            blurTweenCancellation = new TweenCancellationToken();
            Tween.To(
                this,
                TweenDurationMilliseconds,
                new TweenProperties(new { Amount = tweenTarget }, 0, Quadratic.EaseOut),
                blurTweenCancellation
            );
        }

        public void PostProcess(
            RenderTarget source,
            RenderTarget target,
            global::Ixtarex.Engine.RenderInfo renderInfo,
            int pass
        )
        {
            if (!renderInfo.IsMainView)
            {
                // we only support post-process for the main view
                target.BlitTexture(source.ColorTexture, passThroughMaterial, BlitTextureOptions.None);
                return;
            }

            switch (drawState)
            {
                // The capture frame is copied unchanged into initialScreenshot and also passed
                // through to the target, so nothing visibly changes yet.
                case DrawState.InitialScreenshot:
                    initialScreenshot.BlitTexture(source.ColorTexture, passThroughMaterial, BlitTextureOptions.NoBlend);
                    target.BlitTexture(source.ColorTexture, passThroughMaterial, BlitTextureOptions.NoBlend);
                    break;
                // Cross-fades the live frame and the stored blur: at Amount 0.25 the output is 75%
                // live frame and 25% blurred image.
                case DrawState.TweenOut:
                    if (pass == 0)
                    {
                        mixMaterial.GetParameter("Amount0").SetValue(1f - Amount);
                        mixMaterial.GetParameter("Amount1").SetValue(Amount);
                        target.BlitTexture(
                            source.ColorTexture,
                            blurredScreenshot.ColorTexture,
                            mixMaterial,
                            BlitTextureOptions.NoBlend
                        );
                    }

                    break;
                // Pass 0 blurs the captured frame vertically straight into the target; pass 1
                // blurs its source horizontally into blurredScreenshot, which keeps the latest
                // blurred image for Frozen and TweenOut, and then copies it to the target.
                case DrawState.TweenIn:
                    if (pass == 0)
                    {
                        target.BlitTexture(initialScreenshot.ColorTexture, blurVMaterial, BlitTextureOptions.NoBlend);
                    }

                    if (pass == 1)
                    {
                        blurredScreenshot.BlitTexture(source.ColorTexture, blurHMaterial, BlitTextureOptions.NoBlend);
                        target.BlitTexture(
                            blurredScreenshot.ColorTexture,
                            passThroughMaterial,
                            BlitTextureOptions.NoBlend
                        );
                    }

                    break;
                // The live source is ignored here and the stored blur is redrawn.
                case DrawState.Frozen:
                    target.BlitTexture(blurredScreenshot.ColorTexture, passThroughMaterial, BlitTextureOptions.NoBlend);
                    break;
            }
        }

        #region Helpers

        /// <summary>
        /// Composite Simpson's rule over n subintervals of width step: endpoints weigh 1, odd
        /// interior points 4, even interior points 2, and the sum is multiplied by step / 3. With n
        /// = 4 that is f(a) + 4f(a+h) + 2f(a+2h) + 4f(a+3h) + f(b); the weights assume an even n.
        /// </summary>
        private static float SimpsonRule(Func<float, float> func, float a, float b, int n)
        {
            var step = (b - a) / (float)n;
            var result = 0f;
            result += func(a);
            result += func(b);
            for (var i = 1; i < n; i += 2)
            {
                result += 4f * func(a + (float)i * step);
            }

            for (var j = 2; j < n - 1; j += 2)
            {
                result += 2f * func(a + (float)j * step);
            }

            return result * (step / 3f);
        }

        /// <summary>
        /// Integrates the unnormalized Gaussian exp(-x²/(2σ²)) from low to high with four Simpson
        /// subintervals; the missing normalization constant cancels when the filter is divided by
        /// its total.
        /// </summary>
        private static double ComputeAreaUnderGaussianFunc(float sigma, float low, float high)
        {
            return SimpsonRule(
                    x =>
                    {
                        float f = x / sigma;
                        return (float)Math.Exp(-0.5 * f * f);
                    },
                    low,
                    high,
                    4
                );
        }

        /// <summary>
        /// Fills a half kernel by integrating the Gaussian over each tap's interval rather than
        /// sampling one point. The kernel spans x from -3 to 3: with 8 taps, areaPerPixel = 3 /
        /// (0.5 + 7 * 2) = 3 / 14.5; the center covers ±0.5 of that unit and each later tap covers
        /// the next 2 units, so tap 7 ends at 14.5 * areaPerPixel = 3.
        /// </summary>
        private static void ComputeGaussianFilter1D(float sigma, float[] outFilter)
        {
            var totalSum = 0f;

            var areaPerPixel = 3f / (0.5f + (outFilter.Length - 1) * 2);

            for (var i = 0; i < outFilter.Length; ++i)
            {
                if (i == 0)
                {
                    outFilter[i] = (float) ComputeAreaUnderGaussianFunc(
                        sigma,
                        -0.5f * areaPerPixel,
                        0.5f * areaPerPixel
                    );
                    totalSum += outFilter[i];
                }
                else
                {
                    float area = (float)ComputeAreaUnderGaussianFunc(
                        sigma,
                        (0.5f + (i - 1) * 2) * areaPerPixel,
                        (0.5f + i * 2) * areaPerPixel
                    );

                    outFilter[i] = area;
                    // Side taps count twice in the total because the kernel is symmetric, so after
                    // the division the center plus both mirrored sides sum to 1.
                    totalSum += area * 2;
                }
            }

            for (var i = 0; i < outFilter.Length; ++i)
            {
                outFilter[i] /= totalSum;
            }
        }
        #endregion

        /// <summary>
        /// Requested lifecycle; Stopping fades out, while StopImmediate drops the blur on the next
        /// main-view frame.
        /// </summary>
        private enum BlurState
        {
            Stopped,
            Started,
            Stopping,
            StopImmediate
        }

        /// <summary>
        /// Per-frame drawing mode, usually passing through None, InitialScreenshot, TweenIn,
        /// Frozen, TweenOut and back to None, with TweenOut able to return to TweenIn.
        /// </summary>
        private enum DrawState
        {
            InitialScreenshot,
            TweenIn,
            TweenOut,
            Frozen,
            None
        }
    }
}
