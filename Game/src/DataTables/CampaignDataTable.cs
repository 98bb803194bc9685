/*
 * Loads the campaign's location table and, for each location, a POI table named after that
 * location's Id, then builds lookups over them: locations by Id, POIs by POI name, and narrative
 * Ids mapped to a POI plus a customization index. OnTableRefreshed rebuilds these in a fixed
 * order, because each lookup reads the one built before it, and then raises OnRefreshed. The
 * nested PoiData rows expose their two customization slots as parallel two-element arrays, with
 * slot 1 at index 0.
 */
using System.Linq;
using Ixtarex.Util;

namespace Game.DataTables
{
	[Ixtarex.Engine.ComponentAttribute("DataTables/CampaignDataTable", true)]
	public class CampaignDataTable : global::Ixtarex.CaptainPlanet.CrmTableComponent
	{
		public global::System.Collections.Generic.IReadOnlyList<Game.DataTables.CampaignDataTable.LocationData> Locations
		{
			get;
			private set;
		}

		/// <summary>
		/// Built with ToDictionary, so two locations sharing an Id make the refresh throw.
		/// </summary>
		public global::System.Collections.Generic.IReadOnlyDictionary<string, Game.DataTables.CampaignDataTable.LocationData> LocationsByID
		{
			get;
			private set;
		}

		/// <summary>
		/// Keyed by PoiData.POI across every location, so a POI name repeated anywhere makes the
		/// refresh throw.
		/// </summary>
		public global::System.Collections.Generic.IReadOnlyDictionary<string, Game.DataTables.CampaignDataTable.PoiData> POIs
		{
			get;
			private set;
		}

		/// <summary>
		/// Maps each narrative Id to the first POI and customization index found for it; index 0
		/// stands for the POI's own Narrative.
		/// </summary>
		public global::System.Collections.Generic.IReadOnlyDictionary<string, Game.POIAndCustomization> POIsByNarrativeID
		{
			get;
			private set;
		}

		public event global::System.Action OnRefreshed;

		protected override void OnTableRefreshed()
		{
			if (base.Database != null)
			{
				this.Locations = base.GetTable<global::Ixtarex.Engine.TableLoader.GenericListTable<Game.DataTables.CampaignDataTable.LocationData>>("Locations").Table;
				// Each location's POIs must be attached before POIs is built, because SelectMany
				// reads location.Pois; the narrative map comes last because it iterates POIs.
				this.Locations.ForEach(delegate(Game.DataTables.CampaignDataTable.LocationData location)
				{
					location.Pois = this.GetPoiDataList(location.Id);
				});
				this.LocationsByID = this.Locations.ToDictionary((Game.DataTables.CampaignDataTable.LocationData location) => location.Id, (Game.DataTables.CampaignDataTable.LocationData location) => location);
				this.POIs = this.Locations.SelectMany((Game.DataTables.CampaignDataTable.LocationData location) => location.Pois).ToDictionary((Game.DataTables.CampaignDataTable.PoiData poi) => poi.POI);
				this.POIsByNarrativeID = this.BuildPOIsByNarrativeIDMapping();
			}
			// The refresh event still runs when Database is null; validation runs only once
			// Locations holds a value.
			if (this.Locations != null)
			{
				this.Validate();
			}
			if (this.OnRefreshed != null)
			{
				this.OnRefreshed();
			}
		}

		private void Validate()
		{
			this.Locations.ForEach(new global::System.Action<Game.DataTables.CampaignDataTable.LocationData>(this.ValidateLocation));
		}

		private void ValidateLocation(Game.DataTables.CampaignDataTable.LocationData location)
		{
		}

		/// <summary>
		/// Registers each POI's main narrative at index 0, then CustomizationNarrative1 at 1 and
		/// CustomizationNarrative2 at 2, skipping null or empty ones. When two entries share a
		/// narrative Id, the first one reached in POIs.Values order is kept.
		/// </summary>
		private global::System.Collections.Generic.Dictionary<string, Game.POIAndCustomization> BuildPOIsByNarrativeIDMapping()
		{
			global::System.Collections.Generic.Dictionary<string, Game.POIAndCustomization> result = new global::System.Collections.Generic.Dictionary<string, Game.POIAndCustomization>();
			global::System.Action<string, Game.POIAndCustomization> addIfNew = delegate(string narrativeId, Game.POIAndCustomization poiAndCustomization)
			{
				Game.POIAndCustomization existingEntry;
				if (result.TryGetValue(narrativeId, out existingEntry))
				{
					return;
				}
				result[narrativeId] = poiAndCustomization;
			};
			foreach (Game.DataTables.CampaignDataTable.PoiData poiData in this.POIs.Values)
			{
				if (!string.IsNullOrEmpty(poiData.Narrative))
				{
					addIfNew(poiData.Narrative, new Game.POIAndCustomization(poiData, 0, false));
				}
				// The index advances even for an empty slot, so it stays tied to the slot number:
				// an empty CustomizationNarrative1 still leaves CustomizationNarrative2 at index
				// 2.
				int customizationIndex = 1;
				foreach (string customizationNarrative in poiData.CustomizationNarratives)
				{
					if (!string.IsNullOrEmpty(customizationNarrative))
					{
						addIfNew(customizationNarrative, new Game.POIAndCustomization(poiData, customizationIndex, false));
					}
					customizationIndex++;
				}
			}
			return result;
		}

		/// <summary>
		/// Each location's POIs live in their own table, named by the location Id.
		/// </summary>
		private global::System.Collections.Generic.IReadOnlyList<Game.DataTables.CampaignDataTable.PoiData> GetPoiDataList(string locationId)
		{
			return base.GetTable<global::Ixtarex.Engine.TableLoader.GenericListTable<Game.DataTables.CampaignDataTable.PoiData>>(locationId).Table;
		}

		public CampaignDataTable()
		{
		}

		public class LocationData : global::Ixtarex.Engine.TableLoader.GenericElement<string>
		{
			public string Id
			{
				get;
				set;
			}

			public string MapMesh
			{
				get;
				set;
			}

			public string AmbientSound
			{
				get;
				set;
			}

			public global::System.Collections.Generic.IReadOnlyList<Game.DataTables.CampaignDataTable.PoiData> Pois
			{
				get;
				set;
			}

			/// <summary>
			/// For a TLE location returns the second underscore-separated part of Id, e.g. "A_B_C"
			/// gives "B"; an Id with no underscore has no second part and the indexer throws.
			/// Island locations return null.
			/// </summary>
			public string GetEventName()
			{
				if (this.Type == Game.DataTables.CampaignDataTable.LocationType.TLE)
				{
					return this.Id.Split(new char[]
					{
						'_'
					})[1];
				}
				return null;
			}

			/// <summary>
			/// Returns a new list without the final POI: 3 POIs give the first 2, and an empty list
			/// stays empty because Take with -1 yields nothing.
			/// </summary>
			internal global::System.Collections.Generic.List<Game.DataTables.CampaignDataTable.PoiData> GetPOIsExceptLast()
			{
				return this.Pois.Take(this.Pois.Count<Game.DataTables.CampaignDataTable.PoiData>() - 1).ToList<Game.DataTables.CampaignDataTable.PoiData>();
			}

			public Game.DataTables.CampaignDataTable.LocationType Type
			{
				get;
				set;
			} = Game.DataTables.CampaignDataTable.LocationType.Island;

            public LocationData()
            {
            }
        }

		public enum LocationType
		{
			Island,
			TLE
		}

		public class PoiData
		{
			public string POI
			{
				get;
				set;
			}

			public Game.DataTables.CampaignDataTable.PoiType Type
			{
				get;
				set;
			}

			public global::System.Collections.Generic.List<string> UnlockBy
			{
				get;
				set;
			}

			public string MainCharacter
			{
				get;
				set;
			}

			public string Narrative
			{
				get;
				set;
			}

			public string Customization1
			{
				get;
				set;
			}

			public string CustomizationPrice1
			{
				get;
				set;
			}

			public string CustomizationNarrative1
			{
				get;
				set;
			}

			public string Customization2
			{
				get;
				set;
			}

			public string CustomizationPrice2
			{
				get;
				set;
			}

			public string CustomizationNarrative2
			{
				get;
				set;
			}

			public string PhotoPriceTier
			{
				get;
				set;
			}

			/// <summary>
			/// Each of these array getters builds a new two-element array on every call, slot 1 at
			/// index 0 and slot 2 at index 1; entries may be null.
			/// </summary>
			public string[] CustomizationCharacters
			{
				get
				{
					return new string[]
					{
						this.Customization1,
						this.Customization2
					};
				}
			}

			public string[] CustomizationPrices
			{
				get
				{
					return new string[]
					{
						this.CustomizationPrice1,
						this.CustomizationPrice2
					};
				}
			}

			public string[] CustomizationNarratives
			{
				get
				{
					return new string[]
					{
						this.CustomizationNarrative1,
						this.CustomizationNarrative2
					};
				}
			}

			/// <summary>
			/// Indexes 1 and 2 match the ones BuildPOIsByNarrativeIDMapping assigns to the same
			/// slots.
			/// </summary>
			public Game.POIAndCustomization[] Customizations
			{
				get
				{
					return new Game.POIAndCustomization[]
					{
						new Game.POIAndCustomization(this, 1, false),
						new Game.POIAndCustomization(this, 2, false)
					};
				}
			}

			public global::Ixtarex.Engine.LocId NameLocId
			{
				get
				{
					return "POIs." + this.POI;
				}
			}

			public override string ToString()
			{
				return this.POI ?? "";
			}

			/// <summary>
			/// Compares strings with ==, so a null narrativeId matches whenever Narrative or either
			/// customization narrative is null.
			/// </summary>
			public bool IsNarrativeHere(string narrativeId)
			{
				return this.Narrative == narrativeId || this.CustomizationNarratives.Contains(narrativeId);
			}

            public PoiData()
            {
            }
        }

		public enum PoiType
		{
			Building,
			Transport,
			InterPOI,
			TLEPOI,
			Regular,
			Neutral,
			Epilogue
		}
	}
}
