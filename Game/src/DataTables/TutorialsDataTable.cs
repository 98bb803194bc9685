/*
 * Loads tutorial rows and works out which level each tutorial runs on, letting a per-version
 * override table change those levels. On refresh when the save has an A/B version, or whenever
 * InitTutorials is called, the Tutorials_<version> table is loaded, and each override row either
 * updates the level of the tutorial with the same id or adds a new tutorial. After that, the bomb,
 * rocket and disco ball tutorial levels are looked up by their fixed ids and kept in properties.
 */
using System.Linq;
using System.Collections.Generic;

using Ixtarex.Engine.TableLoader;
using Game.Tutorials;
using Ixtarex.Engine;
using Newtonsoft.Json;
using Ixtarex.CaptainPlanet;

namespace Game.DataTables
{
    [ComponentAttribute("DataTables/TutorialsDataTable", true)]
	public class TutorialsDataTable : CrmTableComponent
	{
		public List<TutorialData> Tutorials { get; private set; }
        public List<TutorialOverrideData> OverriddenTutorials { get; private set; }

        public const string kBombTutorialID = "BombTuto";
        public const string kRocketTutorialID = "RocketTuto";
        public const string kDiscoBallTutorialID = "DiscoBallTuto";

        public string BombTutorialLevel           { get; private set; }
        public string RocketTutorialLevel         { get; private set; }
        public string DiscoBallTutorialLevel      { get; private set; }

        private TutorialABTestVersion? tutorialVersion;
        /// <summary>
        /// First throws InvalidOperationException when no tutorial has the id, so Tutorials must
        /// already be loaded.
        /// </summary>
        public string IdToLevel(string id) => Tutorials.First(tuto => tuto.Id == id).Level;

        protected override void OnTableRefreshed()
        {
            // Without a database, earlier values stay as they were.
            if (Database == null)
            {
                return;
            }

            var tutorialManager = World.GetGlobalComponent<TutorialManager>();
            var saveData = tutorialManager?.SaveData;
            // A missing manager or save gives null here; this value only decides whether overrides
            // run, while the table chosen comes from the version stored by InitTutorials.
            TutorialABTestVersion? ABVersion = saveData?.ABVersion;

            if (ABVersion.HasValue)
            {
                OverrideTutorials();
            }

            OverridePowerUpTutorialLevels();
        }
        
        public void OverrideTutorials()
        {
            // With no version stored the name uses DEFAULT, giving Tutorials_DEFAULT.
            var tableName = string.Format("Tutorials_{0}", (tutorialVersion ?? TutorialABTestVersion.DEFAULT));
            OverriddenTutorials = GetTable<GenericListTable<TutorialOverrideData>>(tableName).Table;
            Tutorials = GetTable<GenericListTable<TutorialData>>("Tutorials").Table;
            OverriddenTutorials.ForEach(OverrideTutorial);

            OverridePowerUpTutorialLevels();
        }

        private void OverrideTutorial(TutorialOverrideData overriddenTutorial)
        {
            // Matching is by Id; an override for an unknown id appends a tutorial that has only Id
            // and Level set.
            var tutorialToOverride = Tutorials.Find(tutorial => tutorial.Id == overriddenTutorial.Id);
            if (tutorialToOverride != null)
            {
                OverrideTutorialData(tutorialToOverride, overriddenTutorial);
            }
            else
            {
                var tutorialData = new TutorialData {Id = overriddenTutorial.Id};
                OverrideTutorialData(tutorialData, overriddenTutorial);
                Tutorials.Add(tutorialData);
            }
        }

        private void OverrideTutorialData(TutorialData tutorialToOverride, TutorialOverrideData overrideData)
        {
            // Only Level is taken from an override row.
            tutorialToOverride.Level = overrideData.Level;
        }

        private void OverridePowerUpTutorialLevels()
        {
            // Tutorials is fetched from the base table again before the three levels are read.
            Tutorials                = GetTable<GenericListTable<TutorialData>>("Tutorials").Table;
            // With ?. a level stays null when its tutorial row is absent.
            BombTutorialLevel        = Tutorials.FirstOrDefault(tuto => tuto.Id == kBombTutorialID)?.Level;
            RocketTutorialLevel      = Tutorials.FirstOrDefault(tuto => tuto.Id == kRocketTutorialID)?.Level;
            DiscoBallTutorialLevel   = Tutorials.FirstOrDefault(tuto => tuto.Id == kDiscoBallTutorialID)?.Level;
        }
        
        public void InitTutorials(TutorialABTestVersion? tutorialVersion)
        {
            // Stores the version so later refreshes pick the same override table, then applies it
            // at once.
            this.tutorialVersion = tutorialVersion;
            OverrideTutorials();
        }
    }
}
