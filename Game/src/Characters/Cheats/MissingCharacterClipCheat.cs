/*
 * Debug commands that report which required animation clips each character's animator lacks. Each
 * command passes one fixed set of clip names to the logger. The logger loads every character in
 * the character data table from its Mesh path, compares the required names with its embedded
 * animator's clip names, and destroys the object again. A report text is built per character, and
 * only characters missing at least one clip produce a non-empty one.
 */
using Game.DataTables;
using Game.Scripts;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;

using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Game.Characters.Cheats
{
    public static class MissingCharacterClipCheat
    {
        [Debug("Characters")]
        public static void LogAllMissingCharacterClips()
        {
            MissingCharacterClipLogger.Log(RequiredCharacterClips.All, "LogAllMissingCharacterClips");
        }

        [Debug("Characters")]
        public static void LogMissingCharacterDefaultClips()
        {
            MissingCharacterClipLogger.Log(RequiredCharacterClips.Defaults, "LogMissingCharacterDefaultClips");
        }

        [Debug("Characters")]
        public static void LogMissingCharacterSkillClips()
        {
            MissingCharacterClipLogger.Log(RequiredCharacterClips.Skills, "LogMissingCharacterSkillClips");
        }

        [Debug("Characters")]
        public static void LogMissingCharacterPoseClips()
        {
            MissingCharacterClipLogger.Log(RequiredCharacterClips.Poses, "LogMissingCharacterPoseClips");
        }
    }

    internal static class MissingCharacterClipLogger
    {
        /// <summary>
        /// Characters are created and destroyed one at a time, so the loop keeps at most one test
        /// instance alive.
        /// </summary>
        internal static void Log(IEnumerable<string> requiredClips, string header = "")
        {
            IEnumerable<string> allCharacterTemplatePaths = GetCharacterTemplatePaths();
            World world = GameApplication.Instance.World;

            foreach (string templatePath in allCharacterTemplatePaths)
            {
                GameObject character = world.CreateObjectFromFile(templatePath);
                LogCharacter(character, requiredClips);
                // Destroy runs only after LogCharacter has fully consumed the deferred
                // missing-clip query, which reads this object's animator.
                character.Destroy();
            }
        }

        private static IEnumerable<string> GetCharacterTemplatePaths()
        {
            World world = GameApplication.Instance.World;
            CharacterDataTable characterDataTable = world.GetGlobalComponent<CharacterDataTable>();
            Dictionary<string, CharacterData>.ValueCollection characterCollection = characterDataTable.Characters.Values;

            // Yields one template path per data-table entry, so entries that share a Mesh are each
            // loaded separately.
            var characterPaths = characterCollection.Select(characterData => characterData.Mesh);
            return characterPaths;
        }

        private static void LogCharacter(GameObject character, IEnumerable<string> requiredClips)
        {
            string characterLog = GetCharacterLog(character, requiredClips);
            if (!string.IsNullOrEmpty(characterLog))
            {
            }
        }

        private static string GetCharacterLog(GameObject character, IEnumerable<string> requiredClips)
        {
            var log = new StringBuilder();

            IEnumerable<string> characterMissingClips = GetCharacterMissingClips(character, requiredClips); 
            if (characterMissingClips.Any())
            {
                log.AppendLine(character.Name);
                characterMissingClips.ForEach(clip => log.AppendLine(clip));
                // Drops the final character written by the last AppendLine. For example, a
                // character missing "waving" and "pose_sad" yields its name and those two clip
                // names as three lines.
                log.Remove(log.Length - 1, 1);
            }

            return log.ToString();
        }

        private static IEnumerable<string> GetCharacterMissingClips(GameObject character, IEnumerable<string> requiredClips)
        {
            EmbeddedAnimatorComponent animator = character.GetComponent<EmbeddedAnimatorComponent>();
            // The filter is deferred and runs each time it is enumerated, here twice: once in Any
            // and once in ForEach.
            var missingClips = requiredClips.Where(requiredClip => !animator.ClipNames.Contains(requiredClip));
            return missingClips;
        }
    }

    internal static class RequiredCharacterClips
    {
        internal static readonly IEnumerable<string> Defaults = new string[] { "idle", "sad", "celebration", "celebration_long", "waving" };
        internal static readonly IEnumerable<string> Skills = new string[] { "skill_ready", "skill_ready_idle", "skill_use"};
        internal static readonly IEnumerable<string> Poses = new string[] { "pose_angry", "pose_curious", "pose_happy", "pose_neutral", "pose_sad", "pose_scared" };
        /// <summary>
        /// Union also drops repeats. The three sets share no name, so All holds 14 names.
        /// </summary>
        internal static readonly IEnumerable<string> All = Defaults.Union(Skills).Union(Poses);
    }
}
