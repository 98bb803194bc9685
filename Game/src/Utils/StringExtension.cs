using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Game.Utils
{
    public static class StringExtension
    {
        public static string JoinLines(params string[] lines) => JoinLines(lines.AsEnumerable<string>());

        public static string JoinLines(this IEnumerable<string> lines) => string.Join(Environment.NewLine, lines);

        /// <summary>
        /// Removes all HTML Tags from the string
        /// </summary>
        public static string StripHTML(this string input)
        {
            return Regex.Replace(input, "<.*?>", String.Empty);
        }

        /// <summary>
        /// Gets the value of the first tag provided
        /// </summary>
        public static string GetValueOfFirstHTMLTag(string input, string tag)
        {
            Regex tagRegex = new Regex("(?<=<" + tag + "[^>]*>)(.+?)(?=</" + tag + ">)");
            var match = tagRegex.Match(input);
            if(match.Success)
            {
                return match.Value;
            }

            return null;
        }

        /// <summary>
        /// Replaces {tagToReplace} with {replacementTag} with the options {tagProperties}
        /// Example: ReplaceHTMLTag(<color=red>, "color", "b") will result in <b>
        /// </summary>
        public static string ReplaceHTMLTag(string input, string tagToReplace, string replacementTag, string tagProperties = "")
        {
            string tagged;
            if(string.IsNullOrEmpty(tagProperties))
            {
                tagged = Regex.Replace(input, "<" + tagToReplace + "[^>]*>", "<" + replacementTag + ">");
            } else
            {
                tagged = Regex.Replace(input, "<" + tagToReplace + "[^>]*>", "<" + replacementTag + " " + tagProperties + ">");
            }

           return Regex.Replace(tagged, "</" + tagToReplace + ">", "</" + replacementTag + ">");
        }

        /// <summary>
        /// Appends {newTag} after all occurrences of {tagToAppend} with the options {tagProperties}
        /// Example: AppendHTMLTag(<color=red>x</color>, "color", "b", "") will result in <b><color=red>x</color></b>
        /// </summary>
        public static string AppendHTMLTag(string input, string tagToAppend, string newTag, string tagProperties = "")
        {
            string tagged;
            if (string.IsNullOrEmpty(tagProperties))
            {
                tagged = Regex.Replace(input, "<" + tagToAppend + "[^>]*>", "<" + newTag + ">$&");
            }
            else
            {
                tagged = Regex.Replace(input, "<" + tagToAppend + "[^>]*>", "<" + newTag + " " + tagProperties + ">$&");
            }

            return Regex.Replace(tagged, "</" + tagToAppend + ">", "$&</" + newTag + ">");
        }
    }
}
