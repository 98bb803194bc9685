/*
 * Renders model templates offscreen into bitmaps and caches them both in memory and as PNG files
 * in a per-version folder under the cache path. GetBitmapData tries the memory dictionary first,
 * then a file on disk that is at least the requested size. Only after both fail does it
 * instantiate the template under a hidden root and fit an orthographic camera to its mesh bounds.
 * It then renders into a power-of-two target and saves the result. OnStart must run first: it
 * builds the root, reads the game version that names the folder, and deletes folders left by other
 * versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System.Xml.Serialization;
using Ixtarex.Templates;

namespace Game.Components
{
    [Component("Components/BdaeToBitmapDataCache", true)]
    public class BdaeToBitmapDataCache : Component
    {
        public const int kResolutionMultiplier = 2;

        private readonly Dictionary<string, BitmapData> cache = new Dictionary<string, BitmapData>();
        private GameObject CacheRoot;

        private string currentVersionName;

        private string TextureCacheFolder => "BdaeCache";
        private string CacheInfoFile => $"{TextureCacheFolder}";

        public event Action<string, BitmapData, BitmapData> OnCacheInvalidated;

        /// <summary>
        /// Flattens the template path into a file name, for example "ui/icon.tx" becomes
        /// "ui_icon.png".
        /// </summary>
        public static string TemplateFilenameToKey(string templateFilename) => templateFilename.Replace('/', '_').Replace(".tx", ".png");
        public BitmapData GetBitmapData(string templateFilename, int textureWidth, int textureHeight)
        {
            // Sizes are doubled, so a 64 x 32 request needs at least 128 x 64 pixels from disk or
            // from a render.
            textureWidth *= kResolutionMultiplier;
            textureHeight *= kResolutionMultiplier;

            // Recreates the root if it was never made or has been destroyed, because the render
            // below parents the actor and camera to it.
            if (CacheRoot?.Destroyed ?? true)
            {
                InitCaptureEnvironment();
            }

            var key = TemplateFilenameToKey(templateFilename);

            // A miss leaves bitmapData null, which the disk check below relies on.
            if (cache.TryGetValue(key, out var bitmapData) && bitmapData != null)
            {
                return bitmapData;
            }

            var filePath = $"{GlfStream.CachePath}/{TextureCacheFolder}/{currentVersionName}/{key}";

            if (bitmapData == null && GlfStream.Exists(filePath))
            {
                bitmapData = BitmapData.FromFile(filePath);

                // A file smaller than the doubled size is ignored; the template is rendered again
                // and the new image overwrites that file.
                if (bitmapData != null
                    && bitmapData.Width >= textureWidth
                    && bitmapData.Height >= textureHeight)
                {
                    SetCachedData(key, bitmapData);
                    return bitmapData;
                }
            }

            // The actor is placed 10 units in front, within the camera's 1 to 20 depth range, then
            // shifted by the centre of its 2D bounds.
            var actor = GameObject.CreateFromFile(World, templateFilename, CacheRoot, null, Vector3.Front * 10, null);
            var targetBounds = CalculateTargetBounds(actor);

            actor.WorldPosition -= new Vector3(targetBounds.Center, 0);

            var textureWidthPow2 = GameMath.Roundup2powerOfTwo(textureWidth);
            var textureHightPow2 = GameMath.Roundup2powerOfTwo(textureHeight);

            var camera = CacheRoot.AddComponent<CameraComponent>();
            // The aspect ratio follows the power-of-two target size, not the requested size.
            camera.AspectRatio = (float)textureWidthPow2 / textureHightPow2;
            camera.IsOrthogonal = true;
            camera.Near = 1;
            camera.Far = 20;
            camera.RecalculateMatrices();

            var corners = camera.FrustumCoord;
            var cameraWidth = Vector3.Distance(corners[0], corners[1]);
            var cameraHeight = Vector3.Distance(corners[0], corners[3]);

            // These are ratios of the model's bounds extent to the current view size on each axis;
            // taking the larger one applies a single factor to both axes.
            var newMagnificationByWidth = targetBounds.Extent.X / cameraWidth;
            var newMagnificationByHeight = targetBounds.Extent.Y / cameraHeight;

            camera.Magnification *= GameMath.Max(newMagnificationByWidth, newMagnificationByHeight);

            var renderTarget = new RenderTarget(textureWidthPow2, textureHightPow2, PixelFormat.RGBA8888, DepthFormat.Depth24Stencil8);

            // The filter limits drawing to objects under CacheRoot, so other scene content does
            // not appear in the capture.
            World.Render(renderTarget, camera, RenderFilter.FilterByRootObject, CacheRoot);
            World.FlushRender();

            CacheRoot.RemoveComponent(camera);

            actor.DisposeOnRenderThread();
            actor = null;

            renderTarget.SaveToFile(filePath, PixelFormat.RGBA8888);
            renderTarget.Dispose();

            // The image is read back from the saved file, so memory and disk hold the same data.
            bitmapData = BitmapData.FromFile(filePath);
            SetCachedData(key, bitmapData);

            return bitmapData;
        }

        public override void OnStart()
        {
            InitCaptureEnvironment();

            currentVersionName = GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent.Version;
            var cacheFolderPath = System.IO.Path.Combine(GlfStream.CachePath, CacheInfoFile);

            // Every subfolder whose name differs from the current version is deleted recursively.
            ClearOutDatedFolders(cacheFolderPath);

            var versionedCacheFolderPath = System.IO.Path.Combine(cacheFolderPath, currentVersionName);

            // A missing version folder means nothing on disk belongs to this version, so the
            // memory dictionary is emptied as well.
            if (!Directory.Exists(versionedCacheFolderPath))
            {
                ClearCache();
                Directory.CreateDirectory(versionedCacheFolderPath);
            }
        }
        void ClearOutDatedFolders(string cacheFolder)
        {
            if (Directory.Exists(cacheFolder))
            {
                string[] modifedFiles = Directory.GetDirectories(cacheFolder);

                for (int i = 0; i < modifedFiles.Length; i++)
                {
                    DirectoryInfo di = new DirectoryInfo(modifedFiles[i]);
                    var lastdir = di.Name;
                    if (lastdir != currentVersionName)
                    {
                        string combinedPath = System.IO.Path.Combine(cacheFolder, modifedFiles[i]);
                        Directory.Delete(combinedPath,true);
                    }

                }
            }
        }
        void ClearCache()
        {
            cache.Clear();
        }

        protected override void OnDestroy()
        {
            CacheRoot?.Destroy();
            CacheRoot = null;

            // Cached bitmaps are disposed here, so bitmaps handed out earlier must not be used
            // after this component is destroyed.
            cache.Values.ForEach(item => item.Dispose());
            cache.Clear();
        }

        private void InitCaptureEnvironment()
        {
            // A still-live root is destroyed before a new one replaces it, so the component keeps
            // a single capture root.
            if (CacheRoot?.Destroyed == false)
            {
                CacheRoot?.Destroy();
            }

            CacheRoot = World.CreateObject(parentTemplate: null, name: "TextureCacheRoot");
            CacheRoot.CanSave = false;
            CacheRoot.Parent = World.Root;
        }

        private void SetCachedData(string key, BitmapData data)
        {
            cache.TryGetValue(key, out var oldBitmapData);

            // A null bitmap removes the entry without raising the event. A non-null one replaces
            // any old entry and reports the old (null if new) and new bitmaps to listeners; the
            // old one is not disposed here.
            if (data != null)
            {
                cache[key] = data;
                OnCacheInvalidated?.Invoke(key, oldBitmapData, data);
            }
            else
            {
                cache.Remove(key);
            }
        }

        private static AxisBox2 CalculateTargetBounds(GameObject target)
        {
            // Only non-editor mesh components count, and corner points marked invalid are dropped;
            // if none remain, Enumerable.Min throws on the empty list.
            var boundingBoxes = target.AllComponents
                .Where(cmp => cmp.IsEditorOnly() == false)
                .OfType<MeshComponent>()
                .Select(mesh => mesh.WorldBoundingBox);

            var validPoints = boundingBoxes.SelectMany(boundingBox => boundingBox.Points).Where(point => point.IsValid)
                .ToList();

            return AxisBox2.FromOrderedPoints(
                new Vector2(
                    validPoints.Min(point => point.X),
                    validPoints.Min(point => point.Y)
                ),
                new Vector2(
                    validPoints.Max(point => point.X),
                    validPoints.Max(point => point.Y)
                )
            );
        }
    }
}
