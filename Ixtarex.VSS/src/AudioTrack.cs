/*
 * Wraps one synchronisation reference in the sound framework, created from an action label and
 * bound to the first global audio actor found. Load resolves the label to a GUID, searches the
 * application's worlds for an AudioGlobalActorComponent and stores the returned instance id.
 * Start, Pause and the cursor queries act only while that id is above 0. Unload, and so Dispose,
 * destroys the reference and resets the id to 0, after which Load can create a new one.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.VSS
{
    public class AudioTrack : IAudioTrack, IDisposable
    {
        private readonly string m_targetActionLabel;

        /// <summary>
        /// 0 means that no reference is loaded.
        /// </summary>
        private ulong m_referenceInstanceId;

        /// <summary>
        /// Hidden, so that every track is built with an action label.
        /// </summary>
        private AudioTrack() { }

        public AudioTrack(string actionLabel)
        {
            m_targetActionLabel = actionLabel;
        }

        public bool Load()
        {
            // A repeated Load returns true without creating a second reference.
            if (m_referenceInstanceId > 0)
                return true; // Already instanciated ?

            try
            {
                // Find action GUID to instanciate
                string actionGuid = VoxSoundSystemFramework.ActionLabeltoGUID[m_targetActionLabel];

                if (actionGuid != null)
                {
                    // Find AudioGlobalActor in a World
                    // Current implementation : iterate worlds & use first match
                    foreach (World world in GameApplication.Instance.Worlds)
                    {
                        AudioGlobalActorComponent globalAudioActor =
                            System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<AudioGlobalActorComponent>(world.WorldComponents.AllComponents));

                        if (globalAudioActor != null)
                        {
                            ulong actorId = globalAudioActor.GetId();

                            // ulong.MaxValue is treated as an invalid actor id and makes Load
                            // return false without creating anything.
                            if (actorId != ulong.MaxValue)
                            {
                                m_referenceInstanceId = VoxSoundSystemFramework.AudioSyncReferenceCreate(actionGuid, actorId);
                                return true;
                            }
                            return false;
                        }
                    }
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            // Reached when the GUID is null or when no world holds a global actor.
            return false;
        }

        public void Unload()
        {
            if (m_referenceInstanceId > 0)
            {
                VoxSoundSystemFramework.AudioSyncReferenceDestroy(m_referenceInstanceId);
                m_referenceInstanceId = 0;
            }
        }

        public void Start()
        {
            if (m_referenceInstanceId > 0)
            {
                VoxSoundSystemFramework.AudioSyncReferenceStart(m_referenceInstanceId);
            }
        }

        public void Pause()
        {
            if (m_referenceInstanceId > 0)
            {
                VoxSoundSystemFramework.AudioSyncReferencePause(m_referenceInstanceId);
            }
        }

        // Backward compatibility
        [Obsolete("Use GetCursorPosition(out double outCursorPosition)")]
        public bool GetCursorPosition(out double outCursorPosition, out AudioTrackStatus outStatus)
        {
            // -1000000 and IsDestroyed are what the caller gets when nothing is loaded; when
            // something is loaded, the boolean result is the framework call's own return value.
            outCursorPosition = -1000000;
            outStatus = AudioTrackStatus.IsDestroyed;

            bool result = false;

            if (m_referenceInstanceId > 0)
            {
                // This wrapper is just temp; In the future, GetCursorPosition will return only one enum
                int getCurPosResult = (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_ErrorUnknown;

                double cursorPos = -1000000;

                result = VoxSoundSystemFramework.AudioSyncReferenceGetCursorPosition(m_referenceInstanceId, out cursorPos, out getCurPosResult);

                outCursorPosition = cursorPos;
                // Maps the framework code: Invalid to IsChanging, Unavailable to IsWaiting, Ok to
                // IsAvailable and ErrorUnknown to IsDestroyed; any other code keeps the initial
                // IsDestroyed.
                switch (getCurPosResult)
                {
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_Invalid:
                        outStatus = AudioTrackStatus.IsChanging;
                        break;
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_Unavailable:
                        outStatus = AudioTrackStatus.IsWaiting;
                        break;
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_Ok:
                        outStatus = AudioTrackStatus.IsAvailable;
                        break;
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_ErrorUnknown:
                        outStatus = AudioTrackStatus.IsDestroyed;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same mapping as the obsolete overload, but ignores the framework's boolean
        /// result and returns only the status; with no loaded reference the result is IsDestroyed
        /// and the position -1000000.
        /// </summary>
        public AudioTrackStatus GetCursorPosition(out double outCursorPosition)
        {
            outCursorPosition = -1000000;

            AudioTrackStatus status = AudioTrackStatus.IsDestroyed;

            if (m_referenceInstanceId > 0)
            {
                // This wrapper is just temp; In the future, GetCursorPosition will return only one enum
                int getCurPosResult = (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_ErrorUnknown;

                double cursorPos = -1000000;

                VoxSoundSystemFramework.AudioSyncReferenceGetCursorPosition(m_referenceInstanceId, out cursorPos, out getCurPosResult);

                outCursorPosition = cursorPos;
                switch (getCurPosResult)
                {
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_Invalid:
                        status = AudioTrackStatus.IsChanging;
                        break;
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_Unavailable:
                        status = AudioTrackStatus.IsWaiting;
                        break;
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_Ok:
                        status = AudioTrackStatus.IsAvailable;
                        break;
                    case (int)Ixtarex.VSS.AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_ErrorUnknown:
                        status = AudioTrackStatus.IsDestroyed;
                        break;
                }
            }
            return status;
        }

        #region IDisposable Implementation
        /// <summary>
        /// Dispose only unloads, so calling it again does nothing once the id is 0.
        /// </summary>
        public void Dispose()
        {
            Unload();
        }

        #endregion
    }
}
