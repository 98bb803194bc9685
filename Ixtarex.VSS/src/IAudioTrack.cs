/*
 * Declares a track contract with load, unload, start, pause and a cursor-position query that
 * returns a status, along with the status values used by that query and by the native cursor call.
 */
using System;

namespace Ixtarex.VSS
{
    public interface IAudioTrack
    {
        bool Load();
        void Unload();
        void Start();
        void Pause();
        AudioTrackStatus GetCursorPosition(out double outCursorPosition);
    }

    public enum AudioTrackStatus
    {
        IsDestroyed,
        IsWaiting,
        IsChanging,
        IsAvailable,
    }

    /// <summary>
    /// Status codes written by VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition; the values are shared with the native side.
    /// </summary>
    public enum AudioTrackGetCurrentPositionResult
    {
        AudioTrackGetCurrentPositionResult_Ok = 0,
        AudioTrackGetCurrentPositionResult_Invalid = 1,
        AudioTrackGetCurrentPositionResult_Unavailable = 2,
        /// <summary>
        /// AudioSyncReferenceGetCursorPosition writes this code before calling native, so it is
        /// what remains if native writes no status.
        /// </summary>
        AudioTrackGetCurrentPositionResult_ErrorUnknown = 3,
    }
}
