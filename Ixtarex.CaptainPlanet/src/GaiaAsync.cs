/*
 * Exposes native online requests as tasks and builds local paths for asset files. Each request
 * method creates a GaiaRequest, passes a GCHandle pointer to it into a native call, and returns
 * the request's task. A nonzero result from that call completes the request at once with that code
 * and an empty response. Otherwise the task stays pending until SetCompleted is called on the
 * request.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Ixtarex.Engine;

namespace Ixtarex.CaptainPlanet
{
	public partial class GaiaAsync
	{
		#region Iris
		/// <summary>
		/// Subfolder joined under the native base path. It is also sent to native code as the
		/// folder argument by GetAndSaveAsset.
		/// </summary>
		public const string IrisAssetsFolder = "iris";

		internal const string ArchivedContent = "img/splashscreen_portrait.png";

		public static string GetIrisAssetsPath(string assetName, bool archive)
		{
			// first, get iris base path
			IntPtr irisBasePathPtr = GetIrisBaseFolder_private();
			// The native string is copied into a managed string first and only then destroyed, so
			// basePath stays valid after the release.
			string basePath = MoreMarshal.NativeStringToString(irisBasePathPtr);
			MoreMarshal.DestroyNativeString(irisBasePathPtr);

			// then, create full path
			string path = Path.Combine(basePath, IrisAssetsFolder, assetName);

			// maybe it's an archived content
			if (!archive)
			{
				// For assetName "logo" with archive false, the result ends in iris/logo.data under
				// the base folder. Archived assets keep their bare name.
				path += ".data";
			}

			return path;
		}
		#endregion

		#region GaiaAsync
		public static Task<GaiaRequest> GetBanMessage(string errorResponse)
		{
			// The task is read before the native call, which may complete the request at once.
			GaiaRequest request = new GaiaRequest();
			Task<GaiaRequest> task = request.Task;

			int result = GetBanMessage_private(request.ToIntPtr(), errorResponse);

			// On a nonzero result the request is completed here with that code and an empty
			// response, so awaiting callers see ResponseCode set to it.
			if (result != 0)
			{
				request.SetCompleted(result, string.Empty);
			}

			return task;
		}

		public static Task<GaiaRequest> GetCredentialList()
		{
			GaiaRequest request = new GaiaRequest();
			Task<GaiaRequest> task = request.Task;

			int result = GetCredentialList_private(request.ToIntPtr());

			if (result != 0)
			{
				request.SetCompleted(result, string.Empty);
			}

			return task;
		}

		public static Task<GaiaRequest> GetSeshatProfile()
		{
			GaiaRequest request = new GaiaRequest();
			Task<GaiaRequest> task = request.Task;

			int result = GetSeshatProfile_private(request.ToIntPtr());

			if (result != 0)
			{
				request.SetCompleted(result, string.Empty);
			}

			return task;
		}

		public static Task<GaiaRequest> GetAndSaveAsset(string assetName)
		{
			GaiaRequest request = new GaiaRequest();
			Task<GaiaRequest> task = request.Task;

			int result = GetAndSaveAsset_private(request.ToIntPtr(), assetName, IrisAssetsFolder);

			if (result != 0)
			{
				request.SetCompleted(result, string.Empty);
			}

			return task;
		}

		public static Task<GaiaRequest> RequestSecuredMessages()
		{
			GaiaRequest request = new GaiaRequest();
			Task<GaiaRequest> task = request.Task;

			int result = RequestSecuredMessages_private(request.ToIntPtr());

			if (result != 0)
			{
				request.SetCompleted(result, string.Empty);
			}

			return task;
		}
		#endregion
	}
}
