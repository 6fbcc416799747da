using System;

/// <summary>
/// The player's data as the game API answers a log-in or a profile request.
/// </summary>
[Serializable]
public class PlayerData_Req
{
    public string access_token;
    public Data data = new Data();

    [Serializable]
    public class Data
    {
        public string _id;
        public string username;
        public string user_id;
        public string user_progress_id;
        public string img_url;
        public PlayerProfileData player_profile = new PlayerProfileData();
    }

    [Serializable]
    public class PlayerProfileData
    {
        public XP xp = new XP();
    }

    [Serializable]
    public class XP
    {
        public float current_xp;
        public float next_xp_reward;
        public float previous_xp_reward;
    }
}
