/*
 * Serializable result with public error fields, exposed to IRequestResult through explicit members
 * because the fields share the property names.
 */
using System;

namespace Galradex.Networking.Core
{
    [Serializable]
    public class SimpleRequestResult : IRequestResult
    {
        public int ErrorCode;
        public string ErrorMessage;
        int IRequestResult.ErrorCode => ErrorCode;
        string IRequestResult.ErrorMessage => ErrorMessage;
    }
}
