using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.DataTables;
using Game.SaveData;
using Game.Scripts;
using Game.SideProgress;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;
using Game.Narrative;

namespace Game.Narrative
{ 
	[Component("Narrative/RecreateNarrativePhoto", true)]
	public class RecreateNarrativePhoto : Component
	{
		public bool InPhotoRetakeMode { get; private set; }
		
		private Map map;
		private Campaign campaign;

		private RestorablePoi poiToRestore;
		
		public override void OnStart()
		{
			map = World.GetGlobalComponent<MainMenuLogic>().Map;
			campaign = World.GetGlobalComponent<Campaign>();
		}
		
		public Task RecreateMissingPhotos()
		{
			// Continuations run asynchronously so awaiting code does not run inside the
			// coroutine's OnComplete call.
			var retakePhotosTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			
			List<NarrativePhotoData> missingPhotos = World.GetGlobalComponent<NarrativeMode>().FindMissingPhotos();
			// The task completes only after every photo is retaken and the base location is
			// reloaded.
			GameObject.AddComponent<Coroutine>(RetakePhotos(missingPhotos, () => retakePhotosTcs.SetResult(true)));
			return retakePhotosTcs.Task;
		}

		public async Task SetupPhotoScene(string narrativeId)
		{
			NarrativeModeSaveData saveData = World.GetGlobalComponent<NarrativeMode>().SaveData;
			// Single throws unless exactly one saved photo has this narrative id.
			NarrativePhotoData targetPhotoData = saveData.NarrativePhotos.Values.Single(photoData => photoData.NarrativeId == narrativeId);

			var location = campaign.FindLocationForNarrative(narrativeId);

			string assertMessage = $"Could not recreate photo for narrativeId {narrativeId} as its location was not found!";
			await map.SwitchToLocation(location, false);
			map.UpdateMainCamera();

			var poi = map.FindPoiByNarrative(narrativeId);

			assertMessage = $"poi is not found by narrativeId for {narrativeId} in SetupPhotoScene";
			
			// Put back the mesh of the POI changed by the previous call before recording the new
			// one, otherwise the earlier POI keeps its photo mesh.
			await RestorePoi();
			poiToRestore = new RestorablePoi(poi);
			await SetPoiMeshToPhotoMesh(targetPhotoData, poi);
		}

		public async Task RestorePoi()
		{
			if (poiToRestore != null)
			{
				await poiToRestore.Poi.SetMesh(poiToRestore.MeshName);
			}
		}

		private async Task SetPoiMeshToPhotoMesh(NarrativePhotoData photoData, Poi poi)
		{
			//fetch mesh name for poi for photo
			string targetMeshName = null;
			// False when PoiMeshes is null or has no entry for this POI; the mesh is then left
			// unchanged.
			bool isTargetMeshInPhoto = photoData.PoiMeshes?.TryGetValue(poi.POIData.POI, out targetMeshName) == true;
			if (isTargetMeshInPhoto == true)
			{
				await poi.SetMesh(targetMeshName);
			}
		}
		
		private void DeletePhotos(List<NarrativePhotoData> photos)
		{
			foreach (var photo in photos)
			{
				if (photo == null)
					continue;
 
				// File.Delete does nothing when the file does not exist.
				File.Delete(photo.PhotoPath);
			}
		}
		
		/// <summary>
		/// Runs as a coroutine; each engine task is polled with yield until done, so the steps run
		/// in order across frames.
		/// </summary>
		private IEnumerator RetakePhotos(List<NarrativePhotoData> missingPhotos, System.Action OnComplete = null)
		{
			bool mapWasEnabled = map.Enabled;
			InPhotoRetakeMode = true;
			var dataTable = World.GetGlobalComponent<CampaignDataTable>();
			Location baseLocation = World.GetGlobalComponent<MainMenuLogic>().Map.CurrentLocation;

			//mapping locationid to location data for convinence:
			var photoSceneData =
				from photoMetaData in missingPhotos
				select new { PhotoData = photoMetaData, Location = campaign.FindLocationForNarrative(photoMetaData.NarrativeId) };

			// Photos whose narrative has no location are skipped, and ordering by location id
			// groups photos of the same location.
			var orderedPhotoSceneData = photoSceneData.Where(entry => entry.Location != null)
				.OrderBy(entry => entry.Location.Id);
			
			foreach (var data in orderedPhotoSceneData)
			{
				var photoData = data.PhotoData;
				var location = data.Location;
				// Characters would otherwise appear in front of the buildings in the captured
				// image.
				map.ToggleAllCharactersOnMap(false);// disable chars or they interfere with screenshot of building

				var switchToLocationTask = map.SwitchToLocation(location, false);
				while (switchToLocationTask.IsCompleted == false)
				{
					yield return null;
				}

				// Only meshes actually changed are recorded, so only those are restored after the
				// capture.
				var prevPoiToMesh = new Dictionary<Poi, string>();
				var campaign = World.GetGlobalComponent<Campaign>();
				var narrativeMode = World.GetGlobalComponent<NarrativeMode>();
				
				//set narrative poi's mesh to worldstate in save data (used to show different cinematic states etc)
				foreach (var poi in map.CurrentLocation.Pois)
				{
					// The narrative's own POI is shown with its final mesh from the save state
					// rather than the mesh stored in the photo.
					if (poi.POIData.Narrative == photoData.NarrativeId)
					{
						string finalMeshName = campaign.GetFinalMeshPOI(poi.POIData);
						var setPoiBuildingMesh = poi.SetMesh(finalMeshName);
						while (setPoiBuildingMesh.IsCompleted == false)
						{
							yield return null;
						}

						if (narrativeMode.IsNarrativeTLE(photoData.NarrativeId))
						{
							var sideProgress = World.GetGlobalComponent<SideProgressNarrative>();
							sideProgress.DisablePOIs( poi );
							// For a TLE narrative the remaining POIs of the location are not given
							// photo meshes.
							break;
						}

						continue;
					}

					//fetch mesh name for poi for photo
					string targetMeshName = null;
					bool isTargetMeshInPhoto = photoData.PoiMeshes?.TryGetValue(poi.POIData.POI, out targetMeshName) == true;
					if (isTargetMeshInPhoto == false)
					{
						continue;
					}

					string currentMesh = poi.CurrentPoiMesh;
					bool meshesAreDifferent = currentMesh != targetMeshName;
					if (meshesAreDifferent == true)
					{
						prevPoiToMesh.Add(poi, currentMesh);
						
						//poi should be set to the mesh for the narrative photo if the mesh is different from the current mesh
						var setMeshForPhoto = poi.SetMesh(targetMeshName);
						while (setMeshForPhoto.IsCompleted == false)
						{
							yield return null;
						}
					}
				}
				

				if (string.IsNullOrEmpty(photoData.NarrativeId) == true)
				{
					continue;
				}
				
				FirebaseCrashlytics.Instance.Log($"Retaking photo of {photoData.NarrativeId}");
				
				Poi poiForNarrative = map.FindPoiByNarrative(photoData.NarrativeId);
				GameObject cameraNode = poiForNarrative?.PhotoNode;
				if (cameraNode != null)
				{
					cameraNode.Enabled = true;
				}

				CinematicComponent mainCameraCin = null;
				try
				{
					// Left null when the POI node has zero or several cinematic components.
					mainCameraCin = poiForNarrative?.POINode.AllComponents.OfType<CinematicComponent>().SingleOrDefault();
				}
				catch (Exception) //if found multiple CIN comps in POI node, SingleOrDefault will throw
				{
				}
				
				//the photo camera cin must be enabled BEFORE setting mesh else cinematic will be overidden
				if (mainCameraCin != null)
				{
					mainCameraCin.Enabled = true;
					// Play then Stop with Time set in between freezes the cinematic at the
					// recorded time.
					mainCameraCin.Play(null);
					mainCameraCin.Time = photoData.CinematicTime;
					mainCameraCin.Stop(false);
				}
				
				//set location animation step
				EmbeddedAnimatorComponent locationAnimator = null;
				if (poiForNarrative != null)
				{
					locationAnimator = map.CurrentLocation.GetAnimator();
					if (locationAnimator != null)
					{
						locationAnimator.Enabled = false;
						// The animator is disabled so the recorded time stays fixed during the
						// capture.
						locationAnimator.TimeMS = photoData.LocationAnimationTimeMs; 
						yield return null; // give the engine the chance to sync the cameras
					}
				}

				NarrativeCamera narrativeCamera = narrativeMode.ActivateNarrativePhotoCamera(cameraNode);
				// Without a photo node there is no camera, so no photo is taken; the scene is still
				// restored below.
				if (narrativeCamera != null)
				{
					narrativeCamera.SetFromPhotoData(photoData);
					yield return null; // give the engine the chance to sync the cameras
					yield return null;
				
					RenderTarget screenCaptureTx = narrativeCamera.TakePhoto(photoData.PhotoBoundsWidth, photoData.PhotoBoundsHeight, photoData.UIStageScale);

					// REALLY IMPORTANT - If we use Async version it will save it in a different thread, meaning that it will break possible later calls if CalculateUVScaleOffset is called at the same time
					//(It sets a new value only if does not exist, if already exists returns the existing value It's not thread safe, so we cannot use the async version)
					screenCaptureTx.SaveToFile(photoData.PhotoPath);
					screenCaptureTx.Dispose();
					screenCaptureTx = null;
					// The file was just written, so any cached "exists" result for this path is out of
					// date.
					GlfStream.InvalidateExistsCache(photoData.PhotoPath);
				}

				narrativeMode.DeactivateNarrativePhotoCamera();
				if (mainCameraCin != null)
				{
					mainCameraCin.Enabled = false;
				}

				// Skipped if the POI had no photo node.
				if (cameraNode != null)
				{
					cameraNode.Enabled = false;
				}
				//restore the poi's mesh to what it was before (if not main menu)
				foreach (var meshPair in prevPoiToMesh)
				{
					var restorePreviousPoiMesh = meshPair.Key.SetMesh(meshPair.Value);
					while (restorePreviousPoiMesh.IsCompleted == false)
					{
						yield return null;
					}
				}


				if (locationAnimator != null)
				{
					locationAnimator.Enabled = true; //restore to default state as we are done with the photo
					yield return null;
				}
				map.ToggleAllCharactersOnMap(true);
			}

			// restore original location
			InPhotoRetakeMode = false;
			// The location reloaded comes from Progression, not from baseLocation.
			var switchBackToOriginalTask = ReloadBaseLocation(baseLocation);
			while (switchBackToOriginalTask.IsCompleted == false)
			{
				yield return null;
			}
			
			// Switching locations may enable the map, so its earlier disabled state is put back.
			if( mapWasEnabled == false )
				map.Enabled = false;
			
			OnComplete?.Invoke();
		}

		private Task ReloadBaseLocation(Location currentLocation)
		{ 
			var map = World.GetGlobalComponent<MainMenuLogic>().Map;
			var locationData = World.GetGlobalComponent<Progression>().GetLocationToLoad();
 
			return map.SwitchToLocation(locationData, false);
		}
	}

	public class RestorablePoi
	{
		public Poi Poi { get; }
		public string MeshName { get; }

		public RestorablePoi(Poi poi)
		{
			Poi = poi;
			MeshName = Poi.CurrentPoiMesh;
		}
	}
}
