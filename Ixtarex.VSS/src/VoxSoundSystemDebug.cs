/*
 * Two debug toggles grouped under "VSS" that act on every context returned by the framework. One
 * mutes or restores sound through each context's MasterVolume variable, and the other pauses or
 * resumes audio rendering. Both keep their last value in a static flag and ignore writes in
 * headless mode.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;

namespace Ixtarex.VSS
{
    public class VoxSoundSystemDebug
    {
        public static string MasterVolumeLabel { get; } = "MasterVolume";

        private static bool _cheatMasterVolumeMuted = false;
        [DebugAttribute("VSS")]
        public static bool MuteAllSounds
        {
            get
            {
                return _cheatMasterVolumeMuted;
            }
            set
            {
                if (GameApplication.Instance.Args.Headless)
                    return;

                // Muting writes 0 to every context even when sound is already muted. Unmuting
                // writes a fixed 80, not any earlier value, and only when the flag shows that
                // muting was on.
                if (value)
                {
                    foreach (var kv in VoxSoundSystemFramework.GetContexts())
                    {
                        var audioContext = kv.Value;
                        audioContext.SetVariable(MasterVolumeLabel, 0f);
                    }
                }
                else if (!value && _cheatMasterVolumeMuted)
                {
                    foreach (var kv in VoxSoundSystemFramework.GetContexts())
                    {
                        var audioContext = kv.Value;
                        audioContext.SetVariable(MasterVolumeLabel, 80f);
                    }
                }

                // Headless writes return before this point, so the flag does not change there.
                _cheatMasterVolumeMuted = value;
            }
        }

        private static bool _cheatPauseMasterBus = false;
        [DebugAttribute("VSS")]
        public static bool PauseMasterBus
        {
            get
            {
                return _cheatPauseMasterBus;
            }
            set
            {
                if (GameApplication.Instance.Args.Headless)
                    return;

                // Only transitions act, so setting the same value twice neither pauses nor resumes
                // again.
                if (value && !_cheatPauseMasterBus)
                {
                    foreach (var kv in VoxSoundSystemFramework.GetContexts())
                    {
                        var audioContext = kv.Value;
                        audioContext.PauseAudioRendering();
                    }
                }
                else if (!value && _cheatPauseMasterBus)
                {
                    foreach (var kv in VoxSoundSystemFramework.GetContexts())
                    {
                        var audioContext = kv.Value;
                        audioContext.ResumeAudioRendering();
                    }
                }

                _cheatPauseMasterBus = value;
            }
        }
    }
}
