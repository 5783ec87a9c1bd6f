/*
 * Serializable record that pairs a game id and a player id with one campaign's info.
 */
using UnityEngine;
using System;

namespace Lansavia.Unity.CrossPromo {
    #region Class Campaign

    [Serializable]
    public class Campaign
    {
        public string gameID;
        public string playerId;
        public CampaignInfo info;
    }

    #endregion Class Campaign
}
