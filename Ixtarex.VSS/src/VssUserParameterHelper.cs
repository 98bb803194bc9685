/*
 * Static helpers that turn a framework user parameter's type, definition and text value into a
 * typed parameter object, and a definition into the property name used as its key.
 */
using System;
using System.Globalization;

namespace Ixtarex.VSS
{
    public class VssUserParameterHelper
    {
        public static IVssUserParameter CreateUserParameter(VssUserParameterType parameterType, VssUserParameterDefinition parameterDefinition, String initialValue)
        {
            IVssUserParameter userParameter = null;
            // Types not listed here leave userParameter null, which AudioSettingsComponent skips.
            switch (parameterType)
            {
                case VssUserParameterType.String:
                    // SetupBankPath gets the path variant, which carries a file name attribute;
                    // every other string parameter gets the plain string variant.
                    if (parameterDefinition == VssUserParameterDefinition.SetupBankPath)
                        userParameter = new VssUserParameterPath(parameterType, parameterDefinition, initialValue);
                    else
                        userParameter = new VssUserParameterString(parameterType, parameterDefinition, initialValue);
                    break;
                case VssUserParameterType.Float32:
                case VssUserParameterType.Uint32:
                    // Uint32 is also stored as a float. Invariant culture means "343.5" parses the
                    // same on any locale, while text that is not a number throws.
                    float floatinitialValue = float.Parse(initialValue, CultureInfo.InvariantCulture.NumberFormat);
                    userParameter = new VssUserParameterFloat(parameterType, parameterDefinition, floatinitialValue);
                    break;
                case VssUserParameterType.Boolean:
                    // bool.Parse ignores case and surrounding white space, so "true" and "True"
                    // both work; any other text throws.
                    bool boolinitialValue = bool.Parse(initialValue);
                    userParameter = new VssUserParameterBoolean(parameterType, parameterDefinition, boolinitialValue);
                    break;
            }

            return userParameter;
        }

        public static String GetUserParameterName(VssUserParameterDefinition parameterDefinition)
        {
            switch (parameterDefinition)
            {
                case VssUserParameterDefinition.SetupBankPath: return "vss_setup_bank_path";
                case VssUserParameterDefinition.PlatformProfile: return "vss_platform_profile";
                case VssUserParameterDefinition.SpeedOfSoundMs: return "vss_speed_of_sound_m_s";
                case VssUserParameterDefinition.DriverOutputBufferDurationMs: return "vss_driver_output_buffer_duration_ms";
                case VssUserParameterDefinition.UpdateThreadPeriodMs: return "vss_update_thread_period_ms";
                case VssUserParameterDefinition.MixingSampleRateHz: return "vss_mixing_sample_rate_hz";
                case VssUserParameterDefinition.Enabled: return "vss_enabled";
                case VssUserParameterDefinition.AllowAudioRecording: return "vss_allow_audio_recording";
                // Unknown definitions all share the empty name, so in AudioSettingsComponent each
                // later one replaces the earlier under that key.
                default: return "";
            }
        }
    }
}
