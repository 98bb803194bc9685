/*
 * The contract a script host gives running sequences: its sequence, path and state machine, its
 * game object and components looked up by type name, the current time and pause flag, a log sink,
 * and XML loading with an optional cache replacement.
 */
using Ixtarex.Logs;
using Ixtarex.Sequences.Blocks;
using Ixtarex.Util;
using System.Xml.Linq;
using Ixtarex.Sequences;

namespace Ixtarex.Sequences
{
    public interface IScriptComponent
    {
        Sequence GetSequence();
        string GetSequencePath();
        IStateMachine GetStateMachine();

        object GetGameObject();
        string GetGameObjectName();

        object[] GetGameObjectComponents();
        object GetGameObjectComponent(string type);
        object GetGameObjectComponent(string gameObjectName, string type);
        object GetGameObjectComponent(object gameObject, string type);
       
        float Time { get; }

        bool IsPaused { get; }

        void GameLog(string message);

        XDocument GetXML(string path, bool replaceSequenceCache = false);
    }
}
