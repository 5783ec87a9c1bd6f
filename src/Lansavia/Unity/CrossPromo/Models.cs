/*
 * Serializable data shapes that JsonUtility fills from the REST responses. Fields match JSON keys
 * by name, so renaming a field leaves it at its default without any error.
 */
using System;

namespace Lansavia.Unity.CrossPromo {

    #region Models

    [Serializable]
    public class CampaignInfo
    {
        public int campaign_id;
        public string token;
        public string banner_url;
        public string campaign_name;
        public int destination_game_id;
        public string target;
        public string game_url;
        public string mobile_url;
        public string mobile_bundle;
        public string source_game_url;
        public string source_mobile_url;
        public string source_mobile_bundle;
    }

    [Serializable]
    public class RestApiResponse<T>
    {
        /// <summary>
        /// Callers check status against 200; only the banner flow reads code, where 1 means a click
        /// may launch a game.
        /// </summary>
        public int status;
        public int code;
        public string message;
        public T data;
    }

    [Serializable]
    public class Tasks
    {
        public Task[] tasks;
        public Remind[] remind;
    }

    [Serializable]
    public class Task
    {
        public int campaign_id;
        public string task_key;
        /// <summary>
        /// CrossPromo confirms tasks that have status 1 and reward_received 0.
        /// </summary>
        public int status;
        public int reward_received;
        public string date;
        public string banner_url;
        public int task_id;
        public int migration_task;
        public Reward[] rewards;
    }

    [Serializable]
    public class Reward
    {
        public int id;
        public int game_id;
        public int task_id;
        public string name;
        public int reward_id;
        public int amount;
        public string type;
    }

    [Serializable]
    public class Remind
    {
        public string name;
        /// <summary>
        /// ShowReminder parses this date text and treats it as UTC.
        /// </summary>
        public string end_date;
    }
    #endregion Class Models
}
