/*
 * Captures what is needed to re-render a narrative photo: camera zoom, dolly and pan, photo
 * bounds, UI stage scale, cinematic and location-animation times, and the mesh each building POI
 * showed. Newtonsoft serializes it opt-in, so only the [JsonProperty] members persist. It also
 * acts as a reward whose Id is the narrative id. Image paths are derived from the narrative id
 * under the download directory.
 */
using System.Collections.Generic;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Rewards;
using Newtonsoft.Json;

namespace Game.Narrative
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class NarrativePhotoData : IReward
	{
		public static string PhotoDownLoadPath
		{
			get => GameApplication.Instance.GetSystem<CaptainPlanet>().GetDownloadDirectory();
		}
		
		//IReward interface
		public string Id
		{
			get => NarrativeId;
		}

		public string PhotoPath
		{
			get => GetPhotoPathForNarrativeId(NarrativeId);
		}
		
		[JsonProperty] public float CameraZoomPercentage { get; private set; }
		[JsonProperty] public float CameraDollyPercentage { get; private set; }
		[JsonProperty] public Vector2 CameraPanOffset { get; private set; }

		[JsonProperty] public string NarrativeId { get; private set; }

		/// <summary>
		/// Keyed by each POI's POIData.POI with its mesh name as the value. The two narrativeId
		/// constructors leave it null, so readers must allow for null.
		/// </summary>
		[JsonProperty] public Dictionary<string, string> PoiMeshes { get; set; }

		[JsonProperty] public float PhotoBoundsWidth { get; private set; }
		[JsonProperty] public float PhotoBoundsHeight { get; private set; }
		[JsonProperty] public Vector3 UIStageScale { get; private set; }
		
		[JsonProperty] public float CinematicTime { get; private set; }
		[JsonProperty] public float LocationAnimationTimeMs { get; private set; }
		
		/// <summary>
		/// Not serialized, so a deserialized instance always reads false here.
		/// </summary>
		public readonly bool IsNewPhoto;

		public NarrativePhotoData()
		{
			PoiMeshes = new Dictionary<string, string>();
		}
		
		public NarrativePhotoData(string narrativeId)
		{
			NarrativeId = narrativeId;
			// Bounds stay zero and UIStageScale keeps its default here.
			IsNewPhoto = true;
		}

		public NarrativePhotoData(string narrativeId, Rectangle photoRectAbsoluteBounds)
		{
			NarrativeId = narrativeId;
			PhotoBoundsWidth = photoRectAbsoluteBounds.Width;
			PhotoBoundsHeight = photoRectAbsoluteBounds.Height;
			UIStageScale = Vector3.One;
		}
		
		public NarrativePhotoData(NarrativeMode narrativeMode,
			Map map,
			NarrativeCamera narrativeCamera,
			Rectangle photoRectAbsoluteBounds,
			Vector3 uiStageScale,
			float locationAnimationTime,
			float cinematicTime)
		{
			NarrativeId = narrativeMode.NarrativeId;
			
			CameraZoomPercentage = narrativeCamera.ZoomPercetage;
			CameraDollyPercentage = narrativeCamera.DollyPercentage;
			CameraPanOffset = narrativeCamera.CurrentPanOffset;

			PhotoBoundsWidth = photoRectAbsoluteBounds.Width;
			PhotoBoundsHeight = photoRectAbsoluteBounds.Height;

			UIStageScale = uiStageScale;

			LocationAnimationTimeMs = locationAnimationTime;
			CinematicTime = cinematicTime;

			PoiMeshes = new Dictionary<string, string>();
			// A photo captured while retaking missing photos is not counted as new.
			IsNewPhoto = !narrativeMode.InPhotoRetakeMode;
			
			//record all meshes for the pois
			if (narrativeMode.IsNarrativeTLE(NarrativeId))
			{
				return; //TLE is responsible for adding them
			}

			foreach (Poi poi in map.CurrentLocation.BuildingPois)
			{
				// Add throws if two building POIs share the same POI key.
				PoiMeshes.Add(poi.POIData.POI, poi.CurrentPoiMesh);
			}
		}

		public static string GetPhotoPathForNarrativeId(string narrativeId)
		{
			// For example, narrativeId "n1" gives the download directory followed by "/n1.png".
			return PhotoDownLoadPath + "/" + narrativeId + ".png";
		}

		public static string GetTempPhotoPathForNarrativeId(string narrativeId)
		{
			return PhotoDownLoadPath + "/" + narrativeId + "_tmp.png";
		}
	}
}
