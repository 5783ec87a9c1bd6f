/*
 * Wraps a PlayFab error as an exception whose Message is the stored error's ToString, computed on
 * each read rather than passed to the base constructor.
 */
using System;

using PlayFab;

namespace Galradex.PlayFab.Core
{
    public class PlayFabException : Exception
    {
        private PlayFabError m_error;

        public PlayFabException(PlayFabError error)
        {
            Verify<ArgumentNullException>.IsNotNull(error, "error");

            m_error = error;
        }

        public override string Message
        {
            get
            {
                return m_error.ToString();
            }
        }
    }
}
