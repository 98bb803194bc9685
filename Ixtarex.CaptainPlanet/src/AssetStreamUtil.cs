/*
 * Loads a JSON text asset and returns it unchanged when it parses as a JSON object. Otherwise it
 * tries to undo a Base64 plus XOR encoding keyed on the file name, and returns that result only if
 * it parses. A missing file, empty content or any failed parse yields defaultValue.
 */
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixtarex.CaptainPlanet
{
    internal class AssetStreamUtil
    {
        // XOR + Base64 decryption
        private static string DecryptDataXOR64(string text, string passphrase)
        {
            // The key is the sum of the passphrase's character codes. For the passphrase "ab" that
            // is 97 + 98 = 195.
            int passphraseSum = passphrase.AsEnumerable().Sum(c => c);
            text = Encoding.UTF8.GetString(Convert.FromBase64String(text));
            StringBuilder result_builder = new StringBuilder(text);
            StringBuilder decrypted_builder = new StringBuilder(text.Length);

            for (int i = 0; i < text.Length; i++)
            {
                char c = result_builder[i];
                // Every character is XORed with the same key and cast to a 16-bit char. With key
                // 195, 'A' (65) becomes 130.
                c = (char)(c ^ passphraseSum);
                decrypted_builder.Append(c);
            }

            return decrypted_builder.ToString();
        }

        public static string ParseJsonStringFromAssetStream(string filename, string defaultValue = "", bool isEncrypted = true)
        {
            string newJsonString;
            // An empty filename, or a file that GlfStream does not find, returns defaultValue
            // without reading anything.
            if (!string.IsNullOrEmpty(filename) && GlfStream.Exists(filename))
            {
                newJsonString = AssetStream.ReadAllText(filename, false);
                if (!string.IsNullOrEmpty(newJsonString))
                {
                    try
                    {
                        // Check if the data is valid without decrypting it
                        var jsonData = Newtonsoft.Json.Linq.JObject.Parse(newJsonString);
                        // If validation passed JSON structure, return directly
                        if (jsonData != null)
                        {
                            return newJsonString;
                        }
                    }
                    catch (Exception e)
                    {
                        // Decrypt the string only if specified
                        if (isEncrypted)
                        {
                            try
                            {
                                // The passphrase is only the file-name part, so "Config/x.json" is
                                // keyed on "x.json". Invalid Base64 throws here and is caught
                                // below.
                                newJsonString = AssetStreamUtil.DecryptDataXOR64(newJsonString, Path.GetFileName(filename));
                                // Also for the decrypted data, check if the data is valid
                                var jsonData = Newtonsoft.Json.Linq.JObject.Parse(newJsonString);
                                // If validation passed JSON structure, return it
                                if (jsonData != null)
                                {
                                    return newJsonString;
                                }
                            }
                            catch (Exception e2)
                            {
                                    return defaultValue;
                            }
                        }
                    }
                }
            }

            // Reached when the file is missing or empty, or when the plain parse failed and
            // isEncrypted is false.
            return defaultValue;
        }
    }
}
