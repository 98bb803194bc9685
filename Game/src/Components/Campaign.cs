/*
 * Tracks which campaign points of interest are unlocked, disabled or customized. Each answer is
 * derived from the campaign, character and narrative tables plus the player's narrative
 * progression. Narrative-completed and character-unlocked events both lead to UnlockPOIs, which
 * compares the currently unlockable POIs against a cached list and announces only the new ones.
 * The disabled set is recomputed lazily whenever the configured last available narrative changes,
 * and the unlock checks for main POIs read it. Customization indices are persisted in save data
 * and sent over the network, while one in-memory temporary customization can override the saved
 * index for a single POI.
 */
using Game.DataTables;
using Game.Inventories;
using Game.Narrative;
using Game.Online;
using Game.SaveData;
using Game.Scripts.Events;
using Game.Utils;
using Newtonsoft.Json.Linq;
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components
{
	[AutoInstance]
	public class Campaign : PermanentComponent<CampaignSaveData>
	{
		private Progression progression;
		private CharacterDataTable characterDataTable;
		private NarrativeDataTable narrativeDataTable;
		private CampaignDataTable campaignDataTable;
		/// <summary>
		/// POIs already announced as unlocked. OnPostStart rebuilds this from saved progress, so
		/// UnlockPOIs only reports POIs that become unlockable afterwards.
		/// </summary>
		private List<CampaignDataTable.PoiData> unlockedPois = new List<CampaignDataTable.PoiData>();
		/// <summary>
		/// POIs whose unlock chain passes through the POI of the last available narrative.
		/// RecalculateDisabledPois fills it, and GetDisabledPois keeps it current.
		/// </summary>
		public List<CampaignDataTable.PoiData> DisabledPois { get; private set; } = new List<CampaignDataTable.PoiData>();
		/// <summary>
		/// Cache key for DisabledPois. It starts empty, so the first GetDisabledPois call
		/// recomputes unless the configured value is also empty.
		/// </summary>
		private string lastAvailableNarrative = string.Empty;
		/// <summary>
		/// A single POI and index that override the saved customization for that POI only; (null,
		/// 0) means none is active.
		/// </summary>
		private (CampaignDataTable.PoiData POI, int customizationIndex) temporaryCustomization;

		/// <summary>
		/// These location properties build a new filtered list on every access.
		/// </summary>
		public IReadOnlyList<CampaignDataTable.LocationData> EventLocations => campaignDataTable.Locations.Where(l => l.Type == CampaignDataTable.LocationType.TLE).ToList();

		public IReadOnlyList<CampaignDataTable.LocationData> Locations => campaignDataTable.Locations.Where(l => l.Type == CampaignDataTable.LocationType.Island).ToList();

		public IReadOnlyList<CampaignDataTable.LocationData> AllLocations => campaignDataTable.Locations;

		public CampaignDataTable CampaignDataTable => campaignDataTable;

		public IReadOnlyDictionary<string, int> Customizations => SaveData.Customizations;

		[FastAccess]
		public Campaign() : base()
		{
		}

		public override void OnStart()
		{
			base.OnStart();

			// The tables and progression are fetched once here, and every other method relies on
			// OnStart having run.
			campaignDataTable = World.GetGlobalComponent<CampaignDataTable>();
			characterDataTable = World.GetGlobalComponent<CharacterDataTable>();
			narrativeDataTable = World.GetGlobalComponent<NarrativeDataTable>();
			progression = World.GetGlobalComponent<Progression>();

			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			// Both subscriptions route to UnlockPOIs, because either event can change the result
			// of IsPoiNarrativeUnlocked.
			eventManager.OnNarrativeCompleted += OnNarrativeCompleted;

			EventManager secondEventManager = World.GetGlobalComponent<EventManager>();
			secondEventManager.OnCharacterUnlocked += OnCharacterUnlocked;
		}
		/// <summary>
		/// Returns DisabledPois, recomputing it only when the config's LastAvailableNarrative
		/// differs from the cached value.
		/// </summary>
		private IEnumerable<CampaignDataTable.PoiData> GetDisabledPois()
		{
			ConfigDataTable configDataTable = World.GetGlobalComponent<ConfigDataTable>();
			if (lastAvailableNarrative != configDataTable.Config.LastAvailableNarrative)
			{
				// recompute only if last available narrative changed
				lastAvailableNarrative = configDataTable.Config.LastAvailableNarrative;
				RecalculateDisabledPois();
			}

			return DisabledPois;
		}
		/// <summary>
		/// Builds the transitive set of POIs reachable through UnlockBy from the last available
		/// narrative's POI. For example, if B is unlocked by that POI and C by B, the first query
		/// finds B, a loop pass finds C, and the next pass finds nothing and stops. That POI itself
		/// is not added. An id with no POI leaves the list empty.
		/// </summary>
		private void RecalculateDisabledPois()
		{
			DisabledPois.Clear();

			if (campaignDataTable.POIsByNarrativeID.TryGetValue(lastAvailableNarrative, out POIAndCustomization lastValidPoi))
			{
				DisabledPois = campaignDataTable.POIs.Values
					.Where(poi => poi.UnlockBy.Any(unlock => unlock == lastValidPoi.POI.POI))
					.ToList();

				List<CampaignDataTable.PoiData> moreDisabledPois = DisabledPois;

				// go through the list of disabled POIs and disable anything that requires them.
				do
				{
					// Each pass looks for POIs unlocked by anything found in the previous pass.
					// Except drops POIs already collected, so a cycle in UnlockBy still ends.
					moreDisabledPois = campaignDataTable.POIs.Values
						.Where(poi => poi.UnlockBy.Any(unlock => moreDisabledPois.Any(disabled => unlock == disabled.POI)))
						.Except(DisabledPois)
						.ToList();

					DisabledPois.AddRange(moreDisabledPois);

				}
				while (moreDisabledPois.Any()); // keep iterating until we don't find any new POIs
			}
		}
		// OnPostStart is used to setup any state that needs to be triggered after last available narrative has been setup
		public override void OnPostStart()
		{
			base.OnPostStart();
			// The rebuild is deferred through World.Context; until it runs, unlockedPois keeps its
			// prior contents.
			World.Context.Post(() =>
			{
				//recalculate all pois that are unlocked from the last saved state
				unlockedPois = campaignDataTable.POIs.Values.Where(poi => IsPoiNarrativeUnlocked(poi.Narrative)).ToList();
			});
		}

		public override void OnStop()
		{
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnNarrativeCompleted -= OnNarrativeCompleted;

			EventManager secondEventManager = World.GetGlobalComponent<EventManager>();
			secondEventManager.OnCharacterUnlocked -= OnCharacterUnlocked;

			base.OnStop();
		}

		/// <summary>
		/// Re-checks every POI whatever narrative was completed.
		/// </summary>
		private void OnNarrativeCompleted(string narrativeId)
		{
			UnlockPOIs();
		}

		private void OnCharacterUnlocked(CharacterData character) => UnlockPOIs();

		/// <summary>
		/// Only a main POI that is absent from the disabled set counts as enabled; other POIs and
		/// unknown ids give false.
		/// </summary>
		public bool IsPoiNarrativeEnabled(string narrativeId)
		{
			if (campaignDataTable.POIsByNarrativeID.TryGetValue(narrativeId, out var poi))
			{
				if (poi.IsMain)
				{
					// This call refreshes DisabledPois before the check below reads it.
					IEnumerable<CampaignDataTable.PoiData> disabled = GetDisabledPois();
					return !DisabledPois.Any(dp => dp.POI == poi.POI.POI);
				}
			}
			return false;
		}

		public List<CampaignDataTable.PoiData> GetMainLocationPois()
		{
			return Locations.SelectMany(l => l.Pois).ToList();
		}

		/// <summary>
		/// A main POI is ready when the narrative of every POI listed in its UnlockBy is complete.
		/// All returns true when no listed POI exists, so such a POI needs nothing.
		/// </summary>
		public bool IsRequiredPoiNarrativesAreComplete(string narrativeId)
		{
			if (campaignDataTable.POIsByNarrativeID.TryGetValue(narrativeId, out var checkedPoi))
			{
				if (checkedPoi.IsMain)
				{
					IEnumerable<CampaignDataTable.PoiData> requiredPois = campaignDataTable.POIs.Values.Where(poi => checkedPoi.POI.UnlockBy.Contains(poi.POI));
					return requiredPois.All(requiredPoi => progression.IsNarrativeCompleted(requiredPoi.Narrative));
				}
			}
			return false;
		}

		/// <summary>
		/// Any narrative with saved progress counts as unlocked before any other rule, even if it
		/// is a TLEPOI or disabled. Otherwise a main POI needs its character unlocked, the POI
		/// enabled and its prerequisites complete. A non-main POI needs a known, unlocked
		/// character, its own narrative completed, and at least one of that character's
		/// non-InterPOI POIs complete, or none existing.
		/// </summary>
		public bool IsPoiNarrativeUnlocked(string narrativeId)
		{
			if (IsNarrativeStarted(narrativeId))
			{
				return true;
			}

			if (campaignDataTable.POIsByNarrativeID.TryGetValue(narrativeId, out var poi))
			{
				if (poi.POI.Type == CampaignDataTable.PoiType.TLEPOI)
				{
					return false;
				}

				bool alreadyUnlocked = false;
				// A missing character leaves alreadyUnlocked false, which fails both branches
				// below.
				if (characterDataTable.Characters.TryGetValue(poi.CharacterID, out CharacterData data))
				{
					alreadyUnlocked = data.IsUnlockedIn(World.GetGlobalComponent<Inventory>());
				}

				if (poi.IsMain)
				{
					return alreadyUnlocked
						&& IsPoiNarrativeEnabled(narrativeId)
						&& IsRequiredPoiNarrativesAreComplete(narrativeId);
				}
				else
				{
					if (data == null)
					{
						return false;
					}

					// The character's own POIs, excluding InterPOI entries; this query is
					// enumerated again by each Any below.
					var characterPois = campaignDataTable.POIs.Values
						.Where(poi => poi.Type != CampaignDataTable.PoiType.InterPOI && poi.MainCharacter == data.Id);

					bool hasCharacterPois = characterPois.Any();
					bool isNarrativeCompleted = progression.IsNarrativeCompleted(poi.POI.Narrative);
					bool isAnyCharacterPoiComplete = !hasCharacterPois || characterPois.Any(c => progression.IsNarrativeCompleted(c.Narrative));

					return alreadyUnlocked && isNarrativeCompleted && isAnyCharacterPoiComplete;
				}
			}
			return false;
		}

		/// <summary>
		/// Started means NarrativeMode holds a non-empty last completed step id for this narrative.
		/// </summary>
		public bool IsNarrativeStarted(string narrativeId)
		{
			string lastCompletedStepId = World.GetGlobalComponent<NarrativeMode>().GetSavedNarrativeProgress(narrativeId);
			return !string.IsNullOrEmpty(lastCompletedStepId);
		}

		public bool NarrativeContainsPhotoShoot(string narrativeId)
		{
			var narrative = narrativeDataTable.GetNarrativeTable(narrativeId);
			return narrative.Steps.Any(step => step.Type == NarrativeStepType.PhotoShoot || step.Type == NarrativeStepType.TLEPhotoShoot);
		}

		/// <summary>
		/// True once any step up to the current progress step, as EnumerateStepsUpTo yields them,
		/// is an UnlockRegion step. An empty id or no progress gives false.
		/// </summary>
		public bool IsPoiRegionUnlocked(string narrativeId)
		{
			if (!string.IsNullOrEmpty(narrativeId))
			{
				var narrativeTable = narrativeDataTable.GetNarrativeTable(narrativeId);
				var narrativeStep = progression.GetNarrativeProgress(narrativeTable);
				return narrativeStep != null && narrativeTable.EnumerateStepsUpTo(narrativeStep).Any(x => x.Type == NarrativeStepType.UnlockRegion);
			}

			return false;
		}

		/// <summary>
		/// A main POI counts as in progress as soon as it is unlocked, even before it is started;
		/// other POIs need saved progress. Completed narratives are never in progress.
		/// </summary>
		public bool IsNarrativeInProgress(string narrativeId)
		{
			if (!string.IsNullOrEmpty(narrativeId))
			{
				if (campaignDataTable.POIsByNarrativeID.TryGetValue(narrativeId, out POIAndCustomization poi))
				{
					if (poi.IsMain)
					{
						return IsPoiNarrativeUnlocked(narrativeId) && !progression.IsNarrativeCompleted(narrativeId);
					}
					return IsNarrativeStarted(narrativeId) && !progression.IsNarrativeCompleted(narrativeId);
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the last completed non-TLEPOI entry in the enumeration order of POIs.Values, or
		/// null if none is complete.
		/// </summary>
		public CampaignDataTable.PoiData LastFinishedMainNarrativePoiData()
		{
			IEnumerable<CampaignDataTable.PoiData> completedMainNarratives = CompletedMainNarratives();
			return completedMainNarratives.Any() ? completedMainNarratives.Last() : null;
		}

		public IEnumerable<CampaignDataTable.PoiData> CompletedMainNarratives()
		{
			return CampaignDataTable.POIs.Values.Where(poiData => poiData.Type != CampaignDataTable.PoiType.TLEPOI && progression.IsNarrativeCompleted(poiData.Narrative));
		}

		/// <summary>
		/// SingleOrDefault throws if two POIs share the narrative id. For example, "X_Short" with
		/// no exact match is retried as "X".
		/// </summary>
		public CampaignDataTable.PoiData GetPOIForNarrativeID(string narrativeID)
		{
			CampaignDataTable.PoiData poiData = CampaignDataTable.POIs.Values.Where(poiData => poiData.Narrative == narrativeID).SingleOrDefault();
			if (poiData == null && narrativeID.EndsWith("_Short"))
			{
				narrativeID = narrativeID.Replace("_Short", "");
				poiData = CampaignDataTable.POIs.Values.Where(poiData => poiData.Narrative == narrativeID).SingleOrDefault();
			}
			return poiData;
		}

		/// <summary>
		/// Searches the Campaign registered in World rather than this instance, and returns the
		/// first location whose POIs report IsNarrativeHere, or null.
		/// </summary>
		public CampaignDataTable.LocationData FindLocationForNarrative(string narrativeId)
		{
			var locations = World.GetGlobalComponent<Campaign>().AllLocations;
			CampaignDataTable.LocationData location = null;

			foreach (CampaignDataTable.LocationData l in locations)
			{
				bool any = l.Pois.Any(p => p.IsNarrativeHere(narrativeId));

				if (any)
				{
					location = l;
					break;
				}
			}

			return location;
		}

		/// <summary>
		/// Counts ActionPrompt steps before the current step and in total. For example, with steps
		/// [ActionPrompt, Dialogue, ActionPrompt, ActionPrompt] and progress at the third step, two
		/// steps precede it and one is an ActionPrompt, giving (1, 3). No progress gives (0, 3),
		/// and a missing table gives (0, 0).
		/// </summary>
		public (int, int) GetNarrativeProgress(string narrativeId)
		{
			var narrativeTable = narrativeDataTable.GetNarrativeTable(narrativeId);
			if (narrativeTable == null)
			{
				return (0, 0);
			}

			var total = narrativeTable.Steps.Count(step => step.Type == NarrativeStepType.ActionPrompt);

			NarrativeStep? currentStep = progression.GetNarrativeProgress(narrativeTable);
			int current = 0;
			if (currentStep != null)
			{
				current = narrativeTable.Steps.TakeWhile(step => step != currentStep).Count(step => step.Type == NarrativeStepType.ActionPrompt);
			}

			return (current, total);
		}

		public bool IsActionPointNeededForNextStep(string narrativeID)
		{
			return GetActionPointsNeededForNextStep(narrativeID) > 0;
		}

		public int GetActionPointsNeededForNextStep(string narrativeID)
		{
			var narrativeTable = narrativeDataTable.GetNarrativeTable(narrativeID);
			if (narrativeTable == null)
			{
				return 0;
			}

			// Without progress, the first step's cost is used; First throws on a table with no
			// steps.
			NarrativeStep? currentStep = progression.GetNarrativeProgress(narrativeTable) ?? narrativeTable.Steps.First();

			return currentStep.ActionPointCost;
		}

		/// <summary>
		/// Index 0 means the base narrative, and index n selects CustomizationNarratives[n - 1], so
		/// index 2 reads entry 1. A temporary customization shows that narrative's final mesh
		/// regardless of progress. An empty result falls back to the base narrative's mesh.
		/// </summary>
		public string GetActiveMeshOnPoi(CampaignDataTable.PoiData poi)
		{
			string mesh = null;
			int customization = GetCustomizationOfPOI(poi);
			if (customization == 0)
			{
				mesh = GetActiveMeshForNarrative(poi.Narrative);
			}
			else
			{
				var customizationNarrativeToGetMesh = poi.CustomizationNarratives[ customization - 1];

				mesh = GetActiveMeshForNarrative(customizationNarrativeToGetMesh, IsTemporarilyCustomized(poi));
				if (string.IsNullOrEmpty(mesh))
				{
					mesh = GetActiveMeshForNarrative(poi.Narrative);
				}
			}
			return mesh;
		}

		/// <summary>
		/// Takes the first step's Mesh as is, so the result can be null or empty.
		/// </summary>
		public string GetPlaceholderMeshOnPoi(CampaignDataTable.PoiData poi)
		{
			NarrativeTable narrativeTable = narrativeDataTable.GetNarrativeTable(poi.Narrative);
			return narrativeTable.Steps.Select(step => step.Mesh).FirstOrDefault();
		}

		public string GetFinalMeshPOI(CampaignDataTable.PoiData poi)
		{
			NarrativeTable narrativeTable = narrativeDataTable.GetNarrativeTable(poi.Narrative);
			return narrativeTable.Steps.Select(step => step.Mesh).Where(m => !string.IsNullOrEmpty(m)).LastOrDefault();
		}

		/// <summary>
		/// Matches only the POI stored by SetTemporaryCustomizationOfPOI; after a reset the stored
		/// POI is null.
		/// </summary>
		private bool IsTemporarilyCustomized(CampaignDataTable.PoiData poi)
		{
			return temporaryCustomization.POI == poi;
		}

		/// <summary>
		/// Only Island locations are searched here, whereas the two lookups below search
		/// AllLocations.
		/// </summary>
		public CampaignDataTable.LocationData GetLocationByID(string ID)
		{
			CampaignDataTable.LocationData l = null;
			foreach (var island in Locations)
			{
				if (island.Id == ID)
				{
					l = island;
					break;
				}
			}

			return l;
		}

		public CampaignDataTable.LocationData GetLocationForPOINameLocID(string ID)
		{
			CampaignDataTable.LocationData l = null;

			foreach (CampaignDataTable.LocationData location in AllLocations)
			{
				bool any = location.Pois.Any(p => p.NameLocId == ID);

				if (any)
				{
					l = location;
					break;
				}
			}

			return l;
		}

		public CampaignDataTable.LocationData GetLocationForNarrativeId(string ID)
		{
			CampaignDataTable.LocationData l = null;

			foreach (CampaignDataTable.LocationData location in AllLocations)
			{
				bool any = location.Pois.Any(p => p.Narrative == ID);

				if (any)
				{
					l = location;
					break;
				}
			}

			return l;
		}

		/// <summary>
		/// A temporary customization wins. Otherwise TryGetValue leaves 0 for POIs never
		/// customized, which GetActiveMeshOnPoi treats as the base narrative.
		/// </summary>
		public int GetCustomizationOfPOI(CampaignDataTable.PoiData poi)
		{
			if (IsTemporarilyCustomized(poi))
				return temporaryCustomization.customizationIndex;

			SaveData.Customizations.TryGetValue(poi.POI, out int customizationIndex);
			return customizationIndex;
		}

		/// <summary>
		/// Stores the index locally, then sends a one-entry JSON object mapping the POI id to that
		/// index. An active temporary customization for the same POI still overrides it on reads.
		/// </summary>
		public void SetCustomizationOfPOI(POIAndCustomization poiAndCustomization)
		{
			SaveData.Customizations[poiAndCustomization.POI.POI] = poiAndCustomization.CustomizationIndex;
			JObject customizationJObject = new JObject();
			customizationJObject.Add(poiAndCustomization.POI.POI, SaveData.Customizations[poiAndCustomization.POI.POI]);
			TypedNetworkMessage<JToken>.Send(ENetworkMessageType.SET_CUSTOMIZATION, customizationJObject);
		}

		public void SetTemporaryCustomizationOfPOI(POIAndCustomization poiAndCustomization)
		{
			temporaryCustomization = (poiAndCustomization.POI, poiAndCustomization.CustomizationIndex);
		}

		public void ResetTemporaryCustomizationOfPOI()
		{
			temporaryCustomization = (null, 0);
		}

		/// <summary>
		/// Except removes POIs already announced, so repeated events do not re-report them. The
		/// first new POI becomes the last interacted narrative, and listeners receive the whole new
		/// batch.
		/// </summary>
		public void UnlockPOIs()
		{
			List<CampaignDataTable.PoiData> unlockable = campaignDataTable.POIs.Values.Where(poi => IsPoiNarrativeUnlocked(poi.Narrative)).Except(unlockedPois).ToList();

			if (unlockable.Any())
			{
				unlockedPois.AddRange(unlockable);
				World.GetGlobalComponent<NarrativeMode>().SetLastInteractedNarrative(unlockable.First().Narrative); //last interacted narrative: the player gets a detailed view into why a certain poi has been unlocked
				World.GetGlobalComponent<EventManager>().OnPOIsUnlocked?.Invoke(unlockable);
			}
		}

		/// <summary>
		/// With progress, the first step's mesh is replaced by the last non-empty mesh up to the
		/// current step. For example, with meshes [A, "", B, C] and progress at the third step the
		/// result is B, and without progress it is A. With ignoreProgress the last non-empty mesh
		/// overall, C, is returned.
		/// </summary>
		private string GetActiveMeshForNarrative(string narrativeId, bool ignoreProgress = false)
		{
			if (string.IsNullOrEmpty(narrativeId))
			{
				return null;
			}

			var narrativeTable = narrativeDataTable.GetNarrativeTable(narrativeId);
			if (!ignoreProgress)
			{
				var currentStep = progression.GetNarrativeProgress(narrativeTable);

				var firstStep = narrativeTable.Steps[0];
				string mesh = firstStep.Mesh;
				if (currentStep != null)
				{
					string currentMesh = narrativeTable.EnumerateStepsUpTo(currentStep).Select(step => step.Mesh).Where(mesh => !string.IsNullOrEmpty(mesh)).LastOrDefault();
					if (currentMesh != null)
					{
						mesh = currentMesh;
					}
				}

				return mesh;
			}
			else
			{
				//ignoreProgress aims to get the final mesh of a narrative even when not being played
				return narrativeTable.Steps.Select(step => step.Mesh).Where(mesh => !string.IsNullOrEmpty(mesh)).LastOrDefault();
			}
		}

		/// <summary>
		/// Collects the non-empty cinematic ids from the start up to the current step, or the first
		/// step without progress. Distinct keeps first occurrences before Reverse, so [X, Y, X]
		/// becomes [X, Y] and then [Y, X].
		/// </summary>
		public IEnumerable<string> GetCinematicStepsForOverride(string narrativeId)
		{
			var narrativeTable = narrativeDataTable.GetNarrativeTable(narrativeId);
			if (narrativeTable == null)
			{
				return Enumerable.Empty<string>();
			}

			var currentStep = progression.GetNarrativeProgress(narrativeTable) ?? narrativeTable.Steps[0];

			return narrativeTable.EnumerateStepsUpTo(currentStep).Select(step => step.Cinematic).Where(cinematic => !string.IsNullOrEmpty(cinematic)).Distinct().Reverse();
		}
	}
}
