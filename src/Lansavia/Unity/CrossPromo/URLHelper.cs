/*
 * Reads query parameters from the page URL in Application.absoluteURL, decoding names and values,
 * and offers a shortcut for the 'owner' parameter.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Lansavia.Unity.CrossPromo {
    #region Class URLHelper

    public static class URLHelper
    {
        public static Dictionary<string, string> GetURLParametes()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string query = "";
            if (Application.absoluteURL.IndexOf("?") != -1)
            {
                // Keeps only the text between the first and second '?'; without a '?' the query
                // stays empty and the dictionary comes back empty.
                query = Application.absoluteURL.Split(new char[] { '?' })[1];
            }
            char[] delimiterChars = { '?', '&' };
            string[] querylist = query.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
            char[] assignChars = { '=' };
            for (var i = 0; i < querylist.Length; ++i)
            {
                // A limit of 2 splits at the first '=', so 'k=a=b' gives key 'k' and value 'a=b',
                // while 'flag' alone gives 'flag' with an empty value.
                string[] data = querylist[i].Split(assignChars, 2, System.StringSplitOptions.None);
                if (data.Length >= 2)
                {
                    // A parameter named twice keeps its last value.
                    dict[UnityWebRequest.UnEscapeURL(data[0])] = UnityWebRequest.UnEscapeURL(data[1]);
                }
                else if (data.Length == 1)
                {
                    dict[UnityWebRequest.UnEscapeURL(data[0])] = "";
                }
            }
            return dict;
        }

        public static string GetPlayerIdFromURL()
        {
            string playerId = "";
            // TryGetValue sets playerId to null when 'owner' is absent, so the result is null
            // rather than the empty string.
            GetURLParametes().TryGetValue("owner", out playerId);
            return playerId;
        }
    }
    #endregion Class URLHelper
}
