/*
 * Holds string tables loaded from JSON: error texts keyed by integer code and three profanity word
 * lists. Each setter parses its text and replaces the whole field. Each field stays null until its
 * setter runs.
 */
using System.Collections.Generic;

namespace Assets.Core.Model.Common.StringResources
{
    public class StringResourcesManager
    {
        /// <summary>
        /// Maps an integer error code to its text.
        /// </summary>
        public Dictionary<int, string> ErrorCodes;

        public string[] ProfanityWordStarts;
        public string[] ProfanityWordParts;
        public string[] ProfanityWords;

        public void SetErrorCodesFromJson(string jsonData)
        {
            ErrorCodes = Json.JsonMain.FromJsonStr<Dictionary<int, string>>(jsonData);
        }

        public void SetProfanityWordStartsFromJson(string jsonData)
        {
            ProfanityWordStarts = Json.JsonMain.FromJsonStr<string[]>(jsonData);
        }

        public void SetProfanityWordPartsFromJson(string jsonData)
        {
            ProfanityWordParts = Json.JsonMain.FromJsonStr<string[]>(jsonData);
        }

        public void SetProfanityWordsFromJson(string jsonData)
        {
            ProfanityWords = Json.JsonMain.FromJsonStr<string[]>(jsonData);
        }
    }
}
