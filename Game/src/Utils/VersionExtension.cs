/*
 * Turns the game's version string into a System.Version for ordering checks. Parsing keeps only
 * digits and dots, splits on dots, takes at most the requested number of parts (four by default)
 * and builds a Version from however many numbers remain. IsBefore, IsSame and IsSubsequent wrap
 * CompareTo.
 */
using System;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class VersionExtension
    {
        public static string GameVersion => GameApplication.Instance.Version;

        /// <summary>
        /// Builds a new array on every access.
        /// </summary>
        public static char[] Separators =>
            new char[]
            {
                '.'
            };

        /// <summary>
        /// Version ranks a missing component below zero, so 1.2 is before 1.2.0.
        /// </summary>
        public static bool IsBefore(this Version version, Version target) => 0 > version.CompareTo(target);

        public static bool IsSame(this Version version, Version target) => version.CompareTo(target) == 0;

        public static bool IsSubsequent(this Version version, Version target) => 0 < version.CompareTo(target);

        public static Version Version() => ParseGameVersion(GameVersion);

        public static Version Version(int versionNumberCount) => ParseGameVersion(GameVersion, versionNumberCount);

        public static Version ParseGameVersion(string gameVersion) => ParseGameVersion(gameVersion, 4);

        public static Version ParseGameVersion(string gameVersion, int versionNumberCount)
        {
            // A null or empty string yields versionNumberCount zeros, so a count of 3 gives 0.0.0
            // and a count above four throws below. Otherwise "v1.2.3-beta" is filtered to "1.2.3"
            // and becomes [1, 2, 3]. An empty part, as in "1..2", makes int.Parse throw a
            // FormatException.
            int[] versionNumbers = string.IsNullOrEmpty(gameVersion)
                ? new int[versionNumberCount]
                : new string(gameVersion.Where(IsVersionCharacter).ToArray())
                    .Split(Separators)
                    .Take(versionNumberCount)
                    .Select(int.Parse)
                    .ToArray();

            return ParseGameVersion(versionNumbers);
        }

        public static bool IsVersionCharacter(char character) => char.IsDigit(character) || Separators.Contains(character);

        public static Version ParseGameVersion(int[] versionNumbers)
        {
            // One number becomes major.0, so "7" parses as 7.0, and no numbers give 0.0 from the
            // parameterless constructor.
            switch (versionNumbers.Length)
            {
                case 0:
                    return new Version();
                case 1:
                    return new Version(versionNumbers[0], 0);
                case 2:
                    return new Version(versionNumbers[0], versionNumbers[1]);
                case 3:
                    return new Version(versionNumbers[0], versionNumbers[1], versionNumbers[2]);
                case 4:
                    return new Version(versionNumbers[0], versionNumbers[1], versionNumbers[2], versionNumbers[3]);
                default:
                    // Reached only with more than four numbers, for example an explicit count
                    // above four on a long version string.
                    throw InvalidVersionNumbersException(versionNumbers);
            }
        }

        private static NotImplementedException InvalidVersionNumbersException(int[] versionNumbers)
        {
            // The numbers are joined without separators, so [1, 2, 3, 4, 5] gives "versionNumbers
            // 12345".
            string exceptionMessage = "versionNumbers " + string.Join(null, versionNumbers);
            return new NotImplementedException(exceptionMessage);
        }
    }
}
