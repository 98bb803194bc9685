using System;
using System.Collections.Generic;

namespace Ixtarex.VSS
{
    public interface IVssUserParameter
    {
        Type GetPropertyType();
        VssUserParameterType GetParameterType();
        VssUserParameterDefinition GetParameterDefinition();
        object GetParameterValue();
        IEnumerable<Attribute> GetParameterAttributes();
        void SetParameterValue(String label, object value);
    }

    /// <summary>
    /// Values returned by VoxSoundSystemFramework_GetUserParameterType; shared with the native side.
    /// </summary>
    public enum VssUserParameterType
    {
        String = 0,
        Float32 = 1,
        Uint32 = 2,
        Boolean = 3,
    }

    /// <summary>
    /// Values returned by VoxSoundSystemFramework_GetUserParameterDefinition; shared with the native side.
    /// </summary>
    public enum VssUserParameterDefinition
    {
        SetupBankPath = 0,
        PlatformProfile = 1,
        SpeedOfSoundMs = 2,
        DriverOutputBufferDurationMs = 3,
        UpdateThreadPeriodMs = 4,
        MixingSampleRateHz = 5,
        Enabled = 6,
        AllowAudioRecording = 7,
    }
}
