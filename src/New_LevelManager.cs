using System;
using UnityEngine;

/// <summary>
/// Fetches the player's level progress from the game API and keeps it.
/// </summary>
public class New_LevelManager : MonoBehaviour
{
    public static New_LevelManager Instance;

    public LevelProgress PlayerLevelData;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ReqPlayerLevelData()
    {
        string url = GameDataManager.instance.Link.Link_PlayerLevelData() + PlayerPrefs.GetString("UserProgressId");
        StartCoroutine(GameDataManager.instance.Cor_Get(url, webRequest =>
        {
            PlayerLevelData = JsonUtility.FromJson<LevelProgress>(webRequest.downloadHandler.text);
        }));
    }

    [Serializable]
    public class LevelProgress
    {
        public string _id;
        public int level;
    }
}
