using UnityEngine;

/// <summary>
/// Builds the game API's URLs from one base-URL setting.
/// </summary>
public class LinkContainer : ScriptableObject
{
    public string baseUrl = "https://game-api.example/api/public/v0";

    public string Link_SaveProfileImage()
    {
        return baseUrl + "/player/profile/";
    }

    public string Link_PlayerProfile()
    {
        return baseUrl + "/player/profile/";
    }

    public string Link_PlayerCars()
    {
        return baseUrl + "/player/cars";
    }

    public string Link_PlayerLevelData()
    {
        return baseUrl + "/player/progress/";
    }
}
