/*
 * Holds a login result. The constructors reject a null or empty user id and, when one is passed, a
 * null or empty token.
 */
using System;

namespace PlatformLogin
{
    public class PlatformLoginResultSimple : IPlatformLoginResult
    {
        public string UserId { get; private set; }
        public string AutologinToken { get; private set; }

        public PlatformLoginResultSimple(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentException("userId must not be Null or Empty.");
            }
    
            UserId = userId;
        }
        /// <summary>
        /// Chains to the one-argument constructor, so the user id is checked first. The
        /// one-argument form leaves AutologinToken null.
        /// </summary>
        public PlatformLoginResultSimple(string userId, string autologinToken) : this(userId)
        {
            if (string.IsNullOrEmpty(autologinToken))
            {
                throw new ArgumentException("autologinToken must not be Null or Empty.");
            }

            AutologinToken = autologinToken;
        }
    }
}
