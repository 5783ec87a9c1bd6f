/*
 * Exception carrying a request name, error code and message, plus a flag that RequestBase and
 * RequestWrapper check to handle multi-session errors apart from the others.
 */
using Galradex.Networking.Core;
using System;

namespace Galradex.Networking.Error
{
    public class GameLogicException : Exception
    {
        public readonly string RequestName;
        public readonly int ErrorCode;
        public readonly string ErrorMessage;
        public readonly bool MultiSessionDetected;

        /// <summary>
        /// Chains through the other constructors with error code 0 and an empty message.
        /// </summary>
        public GameLogicException(bool multiSessionDetected, string requestName) : this(requestName, 0)
        {
            MultiSessionDetected = multiSessionDetected;
        }

        public GameLogicException(string requestName, int errorCode) : this(requestName, errorCode, string.Empty)
        {
            
        }
        
        public GameLogicException(string requestName, int errorCode, string message) : base(message)
        {
            RequestName = requestName;
            ErrorCode = errorCode;
            ErrorMessage = message;
        }

        /// <summary>
        /// Replaces the base message: code 5 in request Buy with message "X" gives "Error 5 in
        /// request Buy", a newline, then "X".
        /// </summary>
        public override string Message { get { return $"Error {ErrorCode} in request {RequestName}\n{ErrorMessage}"; } }
    }
}
