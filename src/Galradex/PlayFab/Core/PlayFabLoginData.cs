/*
 * Static, process-wide store for the current PlayFab login's entity, player id, session ticket and
 * first login date.
 */
using System;

using PlayFab.ClientModels;

namespace Galradex.PlayFab.Core
{
    public static class PlayFabLoginData
    {
        public static EntityKey Entity { get; set; }
        public static DateTimeOffset FirstLoginDate { get; set; }
        public static string PlayFabId { get; set; }
        public static string SessionTicket { get; set; }
    }
}
