/*
 * Sends a frame's rendering through a set of scene targets and runs each enabled post-process once
 * the world's render layers move past that process's layer. OnBeforeRender builds a queue ordered
 * by layer and sets the number of targets. BeginPostProcess stores the final target and clear
 * colour and arms the chain; the world's static layer events then allocate targets lazily, wrap
 * the deferred layer in a pooled target, and apply queued processes whose layer is below the layer
 * starting. EndPostProcess applies whatever is left, ending in the final target, and disarms.
 * mainTargetIdx is the shared cursor into sceneTargets that every pass moves forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	internal class PostProcessChain : IDisposable
	{
		private PostProcessManager postProcessManager;

		private GammaPostProcess gammaPostProcess;
		private Texture neutralExposure;

		private float lastRenderTargetScale = 1;

		private int targetsCount;
		private List<RenderTarget> sceneTargets = new List<RenderTarget>();
		private List<RenderTarget> postProcessTargets = new List<RenderTarget>();
		/// <summary>
		/// Each entry pairs a process's evaluated layer with the process. The queue is consumed
		/// from the front against rising layer thresholds, so it is expected to hold entries in
		/// ascending layer order.
		/// </summary>
		private Queue<Tuple<int, IPostProcess>> processQueue = new Queue<Tuple<int, IPostProcess>>();
		
		private bool began;
		private bool setupDone;

		private Color clearColor;
		private RenderTarget finalTarget;

		private int mainTargetIdx;
		private RenderTarget deferredTarget;
		private IDeferredRenderer deferredComponent;
        private AntialiasingSetting currentAASetting;

		public PostProcessChain(PostProcessManager postProcessManager)
		{
			this.postProcessManager = postProcessManager;
            HasDepthTexture = PostProcessManager.EnableDepthTextureUsage;

			// These are static events, so the world keeps this chain referenced and keeps calling
			// it until Dispose unsubscribes.
			World.BeginRenderLayer += World_OnBeginRenderLayer;
			World.EndRenderLayer += World_OnEndRenderLayer;
		}

		/// <summary>
		/// Scales the final target's size and clamps each side to at least 1; for example 1920×1080
		/// at scale 0.5 gives 960×540, while a width of 1 at 0.5 truncates to 0 and becomes 1.
		/// </summary>
		private void GetDimensions(out int targetWidth, out int targetHeight)
		{		
			if (PostProcessManager.RenderTargetSizeScale != 1)
			{
				targetWidth = (int)(finalTarget.Width * PostProcessManager.RenderTargetSizeScale);
				targetHeight = (int)(finalTarget.Height * PostProcessManager.RenderTargetSizeScale);
                targetWidth = targetWidth == 0 ? 1 : targetWidth;
                targetHeight = targetHeight == 0 ? 1 : targetHeight;
            }
			else
			{
				targetWidth = finalTarget.Width;
				targetHeight = finalTarget.Height;
			}
		}

		/// <summary>
		/// A non-empty RenderLayer string is evaluated as an expression and rounded away from zero,
		/// so 2.5 becomes 3 and -2.5 becomes -3; an empty string keeps the PostProcess layer.
		/// </summary>
		private int GetProcesLayer(IPostProcess process)
		{
			int postProcessLayer = (int)World.RenderLayer.PostProcess;

			if (!string.IsNullOrEmpty(process.RenderLayer))
			{
				float evaluatedValue;

				MathExpression.ParseAndEvaluate(process.RenderLayer,
					SceneNodeUserData.GetRenderLayerValue, out evaluatedValue);
				postProcessLayer = (int)System.Math.Round(evaluatedValue, 0, MidpointRounding.AwayFromZero);
			}
			
			return postProcessLayer;
		}

		public void OnBeforeRender(World world)
		{
			List<IPostProcess> processList = new List<IPostProcess>();
			processQueue.Clear();

			// OrderBy is stable, so processes on the same layer keep the order the component
			// enumeration returned them in.
			var globalPostProcesses = world.EnumerateActiveComponents<IPostProcess>(ComponentGroupOptions.Ordered)
				.Where(p => p.PostProcessEnabled)
				.OrderBy(GetProcesLayer);

			processList.AddRange(globalPostProcesses);
            if (!world.Headless)
            {
                if (!world.EnumerateActiveComponents<IGammaHandler>().Any())
                {
                    if (gammaPostProcess == null)
                        gammaPostProcess = new GammaPostProcess();
                    processList.Add(gammaPostProcess);
                }
                else if (gammaPostProcess != null)
                {
                    gammaPostProcess.Dispose();
                    gammaPostProcess = null;
                }

                if (!world.EnumerateActiveComponents<IExposureHandler>().Any())
                {
                    if (neutralExposure == null)
                    {
                        // log2(0.18) is about -2.47; this value fills all four channels of a 1×1
                        // float texture that is bound as the exposure texture, with compensation
                        // 0, whenever no exposure handler exists.
                        float neutralEV = GameMath.Log(0.18f, 2);

                        neutralExposure = Texture2D.FromGenerator<Color>(1, 1,
                            (x, y) => new Color(neutralEV, neutralEV, neutralEV, neutralEV), PixelFormat.RGBA128F);
                    }

                    Material.GetGlobalParameter("exposureTexture").SetValue(neutralExposure);
                    Material.GetGlobalParameter("exposureCompensation").SetValue(0f);
                }
                else
                {
                    neutralExposure?.Dispose();
                    neutralExposure = null;
                }
            }

            // deferredComponent still holds the value found on the previous call at this point,
            // because it is refreshed only further below.
            if (deferredComponent != null && processList.Count == 0)
            {
                processList.Add(new PassThroughPostProcess());
            }

            targetsCount = PostProcessManager.RenderTargetCount;

			foreach (var process in processList)
			{
				// The target count is the larger of the configured count and the highest pass
				// count among queued processes.
				targetsCount = System.Math.Max(targetsCount, process.PostProcessPassCount);
				processQueue.Enqueue(Tuple.Create(GetProcesLayer(process), process));
			}

            deferredComponent = world.EnumerateActiveComponents<IDeferredRenderer>(ComponentGroupOptions.Ordered).FirstOrDefault();

			if (processList.Count == 0 && PostProcessManager.RenderTargetSizeScale != 1 && PostProcessManager.RenderTargetSizeScale != lastRenderTargetScale)
			{
				lastRenderTargetScale = PostProcessManager.RenderTargetSizeScale;
			}
		}

		public void BeginPostProcess(World world, RenderTarget finalTarget)
		{
			this.finalTarget = finalTarget;

			clearColor = Color.Black;
			CameraComponent cameraComponent = world.RenderInfo.Camera;
			if (cameraComponent != null && !cameraComponent.Destroyed)
				clearColor = cameraComponent.ClearColor.ToLinearGamma();

			clearColor.A = 0;

			// Until this flag is set, the layer event handlers ignore every render layer.
			began = true;
		}

		private void World_OnBeginRenderLayer(int renderLayer)
		{
			if (!began)
				return;

			if (renderLayer == (int)World.RenderLayer.Deferred)
				BeginDeferred();
			else
				BeginLayer(renderLayer);
		}

		private void World_OnEndRenderLayer(int renderLayer)
		{
			if (!began)
				return;

			if (renderLayer == (int)World.RenderLayer.Deferred)
				EndDeferred();
			else
				EndLayer(renderLayer);
		}

		private void BeginDeferred()
		{
			int targetWidth, targetHeight;
			GetDimensions(out targetWidth, out targetHeight);

			deferredTarget = RenderTarget.GetPooledTarget(targetWidth, targetHeight, 
				deferredComponent.Formats, DepthFormat.None);

			// This needs the scene targets to exist already, that is, PrepareTargets must have run
			// earlier in the frame, because the deferred target borrows the depth of the current
			// main scene target.
			deferredTarget.ShareDepthFrom(sceneTargets[mainTargetIdx]);

			GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(deferredTarget,
				GraphicsSystem.ThreadMode.Parallel, clearColor);
		}

		private void EndDeferred()
		{
			GameApplication.Instance.GetSystem<GraphicsSystem>().UnsetRenderTarget();

			deferredComponent.Compositor.PostProcess(deferredTarget, sceneTargets[mainTargetIdx],
				GameApplication.Instance.World.RenderInfo, 0);

			// Depth sharing is removed before the target goes back to the pool, so the next user
			// of the pooled target does not inherit this frame's depth.
			deferredTarget.ShareDepthFrom(null);
			RenderTarget.ReleasePooledTarget(deferredTarget);
		}

		private void BeginLayer(int renderLayer)
		{
			// On the first layer that qualifies, the targets are allocated and the first scene
			// target is bound. For example, with the queue head at layer 100, layers up to 100
			// draw into the scene target, and the first later layer to begin applies that process.
			if (processQueue.Count > 0 && renderLayer >= -16383)
			{
				if (!setupDone)
				{
					PrepareTargets();
					setupDone = true;
				}
				if (processQueue.Peek().Item1 < renderLayer)
				{
					ApplyLayerProcesses(renderLayer);
				}
			}

			else
			{
				// With nothing queued, or for very low layers, drawing goes straight to the final
				// target, and it is bound only when no render target is bound yet.
				var graphicsSystem = GameApplication.Instance.GetSystem<GraphicsSystem>();

				if (!graphicsSystem.HasRenderTarget())
				{
					graphicsSystem.SetRenderTarget(finalTarget,
						GraphicsSystem.ThreadMode.Parallel, clearColor);
				}
			}
		}

		private void EndLayer(int renderLayer)
		{

		}

		private void ValidateTargets()
		{
			int targetWidth, targetHeight;
			GetDimensions(out targetWidth, out targetHeight);

			// Changed targets count
			if (sceneTargets.Count != targetsCount)
			{
				// should we dispose some targets
				int toKeep = GameMath.Min(sceneTargets.Count, targetsCount);
				// Resizing example: 4 existing targets and targetsCount 2 give toKeep 2 and
				// toAddOrRemove 2, so indices 2 and 3 are disposed, then removed. Going from 1 to
				// 3 appends two null slots, which the loop below fills.
				int toAddOrRemove = sceneTargets.Count - targetsCount;

				for (int i = toKeep; i < sceneTargets.Count; i++)
				{
					sceneTargets[i]?.Dispose();
					postProcessTargets[i]?.Dispose();
				}

				// remove 
				if (toAddOrRemove > 0)
				{
                    sceneTargets.RemoveRange(toKeep, toAddOrRemove);
                    postProcessTargets.RemoveRange(toKeep, toAddOrRemove);
                }

				// add
				else if (toAddOrRemove < 0)
				{
					sceneTargets.AddRange(Enumerable.Repeat<RenderTarget>(null, -toAddOrRemove));
					postProcessTargets.AddRange(Enumerable.Repeat<RenderTarget>(null, -toAddOrRemove));
				}
			}

			// verify all targets
			bool aaChanged = currentAASetting != PostProcessManager.RenderTargetAntialiasingSetting;
			// aaChanged is computed once before the loop, so a change of antialiasing setting
			// rebuilds every slot, even though currentAASetting is updated on the first rebuild.
			for (int i = 0; i < sceneTargets.Count; i++)
			{
				if (sceneTargets[i] == null || 
                    sceneTargets[i].Width != targetWidth ||
					sceneTargets[i].Height != targetHeight || 
                    aaChanged)
                {
                    sceneTargets[i]?.Dispose();
					postProcessTargets[i]?.Dispose();

                    currentAASetting = PostProcessManager.RenderTargetAntialiasingSetting;

					// Only index 0 gets plain D24 depth and, when HasDepthTexture is set, a depth
					// texture; other slots get D24S8 and share depth from index 0.
					var original = new RenderTarget(targetWidth, targetHeight,
						PostProcessManager.RenderTargetPixelFormat,
						i == 0 ? DepthFormat.D24 : DepthFormat.D24S8,
                        (HasDepthTexture && i == 0) ? RenderTargetOptions.GenerateDepthTexture : RenderTargetOptions.None);

					postProcessTargets[i] = new RenderTarget(original, TextureCubeFace.PositiveX);

                    if (currentAASetting != AntialiasingSetting.None)
                    {
                        var aaSceneTargets = new RenderTarget(original, PostProcessManager.RenderTargetAntialiasingSetting);
                        sceneTargets[i] = aaSceneTargets;
                        sceneTargets[i].ShareDepthFrom(i != 0 ? sceneTargets[0] : original);
                        original.Dispose();
                    }
                    else
                    {
                        sceneTargets[i] = original;
                        if (i != 0) 
                            sceneTargets[i].ShareDepthFrom(sceneTargets[0]);
                    }

                    sceneTargets[i].SetFullViewport();
                    postProcessTargets[i].SetFullViewport();
				}
			}
		}

		private void PrepareTargets()
		{
			ValidateTargets();
			mainTargetIdx = 0;
			GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(sceneTargets[mainTargetIdx],
				GraphicsSystem.ThreadMode.Parallel, clearColor);
		}

		public void EndPostProcess(World world)
		{
			if (!began)
				throw new Exception("Invalid PostProcess state. EndPostProcess() called without BeginPostProcess().");

			if (processQueue.Count > 0)
			{
				if (!setupDone)
				{
					PrepareTargets();
					setupDone = true;
				}
				ApplyLayerProcesses(int.MaxValue);
			}

			// Clearing both flags makes the next frame allocate targets again and ignore layer
			// events until BeginPostProcess is called.
			setupDone = false;
			began = false;
		}

		private void ApplyLayerProcesses(int layer)
		{
			// Passing int.MaxValue applies everything left in the queue, whatever each entry's
			// layer.
			while (processQueue.Count > 0 && (processQueue.Peek().Item1 < layer || layer == int.MaxValue))
			{
				var current = processQueue.Dequeue().Item2;

				RenderTarget source;
				RenderTarget target;

				// A process writes its last pass into a real next target when forced to, when it
				// is the last one queued, or when the next queued process belongs to a later
				// layer.
				bool useFinalTarget = current.ForceUseTargetDepth || processQueue.Count == 0 ||
											!(processQueue.Peek().Item1 < layer);
				for (int i = 0; i < current.PostProcessPassCount; i++)
				{
					// Trace with 2 scene targets, mainTargetIdx 0 and one 2-pass process that is
					// the last one queued: pass 0 reads sceneTargets[0], the cursor moves to 1,
					// and it writes postProcessTargets[1]; pass 1 reads sceneTargets[1], the
					// cursor moves to 0, and it writes finalTarget.
					source = sceneTargets[mainTargetIdx];
					mainTargetIdx = (mainTargetIdx + 1) % sceneTargets.Count;

					bool isFinalPass = useFinalTarget && i == current.PostProcessPassCount - 1;

					if (isFinalPass)
					{
						if (processQueue.Count == 0)
						{
							target = finalTarget;
							// finalTarget is set to null after its single use; BeginPostProcess
							// must provide it again before the next frame.
							finalTarget = null;
						}
						else target = sceneTargets[mainTargetIdx];

						target.ForceParallel = true;
					}
					else
					{
						target = postProcessTargets[mainTargetIdx];
					}

					current.PostProcess(source, target,
						GameApplication.Instance.World.RenderInfo, i);

					if (isFinalPass)
						target.ForceParallel = false;
				}
			}
		}

        public bool HasDepthTexture { get; set; }

		public void Dispose()
		{
			World.BeginRenderLayer -= World_OnBeginRenderLayer;
			World.EndRenderLayer -= World_OnEndRenderLayer;

			// The target lists are disposed but not emptied, and Dispose also releases the gamma
			// pass and the neutral exposure texture.
			sceneTargets.ForEach(x => x?.Dispose());
			postProcessTargets.ForEach(x => x?.Dispose());

            currentAASetting = AntialiasingSetting.None;

            neutralExposure?.Dispose();
            neutralExposure = null;
            gammaPostProcess?.Dispose();
            gammaPostProcess = null;
		}
	}
}
