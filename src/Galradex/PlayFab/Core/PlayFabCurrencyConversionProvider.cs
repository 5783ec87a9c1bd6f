/*
 * Maps numeric currency ids to string codes and back, using Codes as the source and a reverse
 * dictionary built lazily from it.
 */
using System.Collections.Generic;

using Galradex.Economy;

namespace Galradex.PlayFab.Core
{
    public class PlayFabCurrencyConversionProvider : ICurrencyConversionProvider, ISystem
    {
        private Dictionary<int, string> m_codes;
        private Dictionary<string, int> m_codeToId;

        public Dictionary<int, string> Codes
        {
            get
            {
                return m_codes;
            }
            set
            {
                m_codes = value;
                // Clearing the reverse map makes the next ToId rebuild it from the new codes.
                m_codeToId = null;
            }
        }

        private Dictionary<string, int> CodeToId
        {
            get
            {
                if (m_codeToId == null)
                {
                    m_codeToId = new Dictionary<string, int>();

                    foreach (KeyValuePair<int, string> pair in Codes)
                    {
                        // Add throws if two ids share one code.
                        m_codeToId.Add(pair.Value, pair.Key);
                    }
                }

                return m_codeToId;
            }
        }

        public string ToCode(int id)
        {
            return Codes[id];
        }

        public int ToId(string code)
        {
            // An unknown code, like an unknown id in ToCode, throws KeyNotFoundException.
            return CodeToId[code];
        }
    }
}
