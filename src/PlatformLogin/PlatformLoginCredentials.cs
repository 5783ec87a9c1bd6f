/*
 * Converts credentials to and from a single string, the login and the token joined by a comma,
 * which is what the encrypted file stores.
 */
using System;
using System.Text;

namespace PlatformLogin
{
    public struct PlatformLoginCredentials
    {
        /// <summary>
        /// The constant is declared below, but this still works because a const is substituted at
        /// compile time.
        /// </summary>
        private static readonly string[] _separators = { _separator };
        private const string _separator = ",";

        public string login;
        public string autologinToken;

        public static implicit operator string(PlatformLoginCredentials credentials)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(credentials.login);
            builder.Append(_separator);
            builder.Append(credentials.autologinToken);
            return builder.ToString();
        }

        public static implicit operator PlatformLoginCredentials(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                throw new ArgumentException("str must not be Null or Empty.");
            }
    
            // Empty pieces are dropped, so "a,,b" still gives two parts. A login containing a
            // comma, as in "a,b,c", gives three parts and throws.
            string[] parts = str.Split(_separators, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length != 2)
            {
                throw new ArgumentException($"str must consist of two parts separated by {_separator}");
            }

            return new PlatformLoginCredentials
            {
                login = parts[0],
                autologinToken = parts[1],
            };
        }
    }
}
