/*
 * Holds a list of error message strings, loaded lazily from the "Game/ErrorMessages" text resource
 * on the first GetErrorMessage call and afterwards handed out at random.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace HOGFramework.model
{
    public static class ErrorMessages
    {
        public static List<string> errorMessages;

        /// <summary>
        /// Expects errorMessages to exist already, as GetErrorMessage creates it just before
        /// calling here; replaces the contents with the strings of the "ErrorMessages" array.
        /// </summary>
        public static void LoadFromJson(LitJson.JsonData jsonData)
        {
            ErrorMessages.errorMessages.Clear();
            for (int i = 0; i < jsonData["ErrorMessages"].Count; i++)
            {
                ErrorMessages.errorMessages.Add(jsonData["ErrorMessages"][i].ToString());
            }
        }

        public static string GetErrorMessage()
        {
            if (errorMessages == null)
            {
                errorMessages = new List<string>();
                using (var reader = new System.IO.StringReader((FlatFramework.Bundles.LoadResource("Game/ErrorMessages", typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset).text))
                {
                    LoadFromJson(LitJson.JsonMapper.ToObject(reader));
                }
            }
            if (errorMessages.Count > 0)
            {
                // The integer overload of Random.Range excludes its upper bound, so the index
                // stays within 0 to Count - 1.
                return errorMessages[UnityEngine.Random.Range(0, errorMessages.Count)];
            }

            return string.Empty;
        }
    }

}
