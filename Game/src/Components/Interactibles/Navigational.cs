/*
 * When its object is tapped, it travels to the chosen location. Taps are ignored while a cloud
 * transition is loading or when the map has no data for the location. If any DLC the destination
 * needs is missing, a popup lists it instead. Otherwise the location switch with clouds starts and
 * is not awaited.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Scripts;
using static Game.Components.CampaignMap.Map;
using System.Linq;
using Game.Utils;

namespace Game.Components.Interactibles
{
	/// <summary>
	///  When tapped, travel to the location given by the navigation index (using the 'global index').
	/// </summary>
	[Component("Components/Interactibles/Navigational")]
    public class Navigational : Component, ITappable
	{	
		[Choice("LocationValues"), Fast]
		public Locations NavigateTo { get; set; }
		
		/// <summary>
		/// Builds a new name-to-value map of every Locations value on each read. The Choice
		/// attribute on NavigateTo uses it as its option list.
		/// </summary>
		public Dictionary<string, Locations> LocationValues => Enum.GetValues(typeof(Locations)).Cast<Locations>().ToDictionary(t => t.ToString(), t => t);

		public override void OnStart()
		{
			GameObject.MakeItClickable();
		}

        public void Tap()
		{
			var map = World.GetGlobalComponent<MainMenuLogic>().Map;

			if (map.IsCloudLoading){ return; }

			var dlData = map.GetLocationFromNavigation(NavigateTo);
			if(dlData == null) return;

			// The destination's map mesh decides which DLC is required.
			var missingDlcNames = DlcManager.Instance.GetMissingDlcForTemplate(dlData.MapMesh);
			if (missingDlcNames.Any())
			{
				DlcManager.Instance.ShowDLCPopup(missingDlcNames.ToArray());
				return;
			}
			
			map.SwitchLocationWithClouds(dlData).FireAndForget();
		}
	}
}
