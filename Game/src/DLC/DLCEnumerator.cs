/*
 * Collects the names of the DLCs the current save depends on by merging the mandatory DLC list
 * with missing DLCs found from five sources: played narrative step meshes, the location's map
 * mesh, side progress events the player took part in, ongoing social events that report missing
 * content, and unlocked character meshes. Every source adds into one HashSet, so a DLC reported by
 * several sources appears once. It reads global components of the running world, so a world must
 * already be loaded.
 */
namespace Game.DLC
{
    using Narrative;
    using System.Collections.Generic;
    using System.Linq;
    using Characters;
    using Ixtarex.Engine;
    using Ixtarex.Logs;
    using Ixtarex.Util;
    using SideProgress;
    using Scripts;
    using Components;
    using SocialEvents;
    using DataTables;

    public class DLCEnumerator
    {
        public static IEnumerable<string> EnumerateRequiredDlcs()
        {
            var world = GameApplication.Instance.World;
            // A set rather than a list, so DLCs reported by overlapping sources collapse into one
            // entry.
            var requiredDlcs = new HashSet<string>();

            DlcManager.Instance.MandatoryDlc.ForEach(mandatoryDlcName => requiredDlcs.Add(mandatoryDlcName));
            
            // Narrative Steps played
            foreach (var narrative in world.GetGlobalComponent<NarrativeMode>().LastNarrativeSteps)
            {
                string narrativeName = narrative.Key;
                string narrativeStep = narrative.Value;
                    
                var narrativeTable = world.GetGlobalComponent<NarrativeDataTable>().TryGetNarrativeTable(narrativeName);
                    
                // A narrative name with no table is skipped rather than treated as an error.
                if (narrativeTable != null)
                {
                    // Only steps up to the last played step are examined, and steps with a null or
                    // empty mesh are dropped before the lookup.
                    var meshes = narrativeTable.EnumerateStepsUpTo(narrativeStep)
                        .Select(step => step.Mesh)
                        .Where(mesh => !string.IsNullOrEmpty(mesh));

                    DlcManager.Instance.GetMissingDlcForTemplate(meshes.ToArray())
                        .ForEach(missingDlc => requiredDlcs.Add(missingDlc));
                }
            }

            // Dlcs for current level
            var locationToLoad = world.GetGlobalComponent<Progression>().GetLocationToLoad();
            var missingLocationDlcs = DlcManager.Instance.GetMissingDlcForTemplate(locationToLoad.MapMesh);
            missingLocationDlcs.ForEach(dlc => requiredDlcs.Add(dlc));

            // Dlcs for side progress events
            var sideProgressManager = world.GetGlobalComponent<SideProgressManager>();
            foreach (string eventName in sideProgressManager.ParticipatedEventNames)
            {
                foreach (string dlc in SideProgressEvent.GetEventDLCsForEventName(eventName))
                {
                    // Event DLC names go through the dependency-aware lookup, not the template
                    // lookup used for meshes.
                    DlcManager.Instance.GetMissingDlcWithDependencies(dlc).ForEach(e => { requiredDlcs.Add(e); });
                }
            }

            // Dlcs for ongoing Events
            var sem = world.GetGlobalComponent<SEMComponent>();
            // Only events implementing IDownloadableContent contribute, and each event's DLCs are
            // passed in a single call.
            foreach (var evt in sem.MissingContentEvents.OfType<IDownloadableContent>())
            {
                DlcManager.Instance.GetMissingDlcWithDependencies(DownloadableContent.AllDlcs(evt).ToArray())
                    .ForEach(e => { requiredDlcs.Add(e); });
            }

            // Dlcs for unlocked characters
            var charMeshes = CharacterManager.UnlockedCharacters
                .Select(characterData => characterData.Mesh)
                .Where(mesh => !string.IsNullOrEmpty(mesh));
                
            DlcManager.Instance.GetMissingDlcForTemplate(charMeshes.ToArray())
                .ForEach(missingDlc => requiredDlcs.Add(missingDlc));

            // The order of the returned names is not defined, because they come from a HashSet.
            return requiredDlcs;
        }
    }
}
