/*
 * Holds one narrative's ordered steps, each a row of table data, and walks them: finding a step's
 * successor, skipping past bubble steps, enumerating up to a given step, and picking the last mesh
 * set. Lookups by id go through a dictionary built once in the constructor, while walks follow
 * list order, so both views describe the same steps.
 */
using System.Linq;
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    public class NarrativeStep : GenericElement<string>
    {
        public string Id { get; set; } // 01, 02
        public NarrativeStepType Type { get; set; } // Skip, Pause, CameraSwitch, TransitionAssets
        public string Cinematic { get; set; } // "Intro", "Loop1", "SeasonalContent"
        public string Clip { get; set; } // "cn_C_intro_001"
        public bool StartTransition { get; set; }
        public bool Transition { get; set; }
        public bool HidePOI { get; set; }

        public string Speaker { get; set; } // Character name
        public string CharacterPose { get; set; } // Idle, Talking, Reaction, Sad, Calm, Confident etc

        public int ActionPointCost { get; set; }
        public string Mesh { get; set; }
        public float? MeshChangeTime { get; set; }
        public CharacterSlot CharacterSlot { get; set; }
        public string CameraPosition { get; set; } // "", "POI_Tick_left_temple", "Tick_Focus"
        public string CameraZoom { get; set; } // "Zoom_out", "Zoom_temple", 
        public float RevealEffectScale { get; set; }
        public bool CanRevert { get; set; }
    }

    public class NarrativeTable
    {
        public string NarrativeId { get; }
        public IReadOnlyList<NarrativeStep> Steps { get; }
        public IReadOnlyDictionary<string, NarrativeStep> StepsByID { get; }

        /// <summary>
        /// Last non-empty Mesh in step order, or null if no step sets one; e.g. meshes A, empty, B
        /// give B.
        /// </summary>
        public string FinalMesh => Steps.Select(step => step.Mesh).Where(mesh => !string.IsNullOrEmpty(mesh)).LastOrDefault();

        public NarrativeTable(string narrativeId, IReadOnlyList<NarrativeStep> steps)
        {
            NarrativeId = narrativeId;
            Steps = steps;
            // ToDictionary throws on duplicate or null step ids, so each Id in the table must be
            // unique and set.
            StepsByID = steps.ToDictionary(step => step.Id, step => step);
        }

        /// <summary>
        /// Matches currentStep by reference, not by Id; if it is absent or the last step, the
        /// result is null.
        /// </summary>
        public NarrativeStep NextStep(NarrativeStep currentStep)
        {
            return Steps
                .SkipWhile((step) => step != currentStep)
                .Skip(1)
                .FirstOrDefault();
        }

        /// <summary>
        /// Skips mesh-less speech bubbles and thought bubbles, stopping at the next step that changes
        /// the scene or needs showing.
        /// </summary>
        public NarrativeStep NextSafeSkipStep(NarrativeStep currentStep)
        {
            // For steps A, B (speech, no mesh), C (thought), D, starting from A this returns D; a
            // speech bubble that sets a mesh stops the skip.
            return Steps
                .SkipWhile((step) => step != currentStep)
                .Skip(1)
                .SkipWhile((step) => (string.IsNullOrEmpty(step.Mesh) && step.Type == NarrativeStepType.SpeechBubble) || step.Type == NarrativeStepType.ThoughtBubble)
                .FirstOrDefault();
        }

        /// <summary>
        /// The matching step itself is included; if no step has stepId, every step is yielded.
        /// </summary>
        public IEnumerable<NarrativeStep> EnumerateStepsUpTo(string stepId)
        {
            foreach (NarrativeStep step in Steps)
            {
                yield return step;

                if (step.Id == stepId)
                    break;
            }
        }

        public IEnumerable<NarrativeStep> EnumerateStepsUpTo(NarrativeStep lastStep)
        {
            return EnumerateStepsUpTo(lastStep.Id);
        }
    }
}
