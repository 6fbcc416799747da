using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Keeps the player's token and data across scene loads, and fetches the profile, the owned cars and
/// the profile image from the game API.
/// </summary>
public class GameDataManager : MonoBehaviour
{
    public static GameDataManager instance;

    public LinkContainer Link;
    public PlayerData_Req DataHolder = new PlayerData_Req();
    public CarData[] PlayerCars = new CarData[0];
    public bool CarDataLoaded;

    public event Action OnRefreshUi;
    public Action<Texture2D> SetProfileImageDelegate;

    private string token;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SetToken(string newToken)
    {
        token = newToken;
    }

    /// <summary>
    /// Takes up the token saved at log-in.
    /// </summary>
    public string GetToken()
    {
        token = PlayerPrefs.GetString("Token", token);
        return token;
    }

    public void PlayerDataUpdate()
    {
        StartCoroutine(Cor_Get(Link.Link_PlayerProfile() + PlayerPrefs.GetString("UserId"), webRequest =>
        {
            DataHolder.data = JsonUtility.FromJson<PlayerData_Req>(webRequest.downloadHandler.text).data;
        }));
    }

    public void UpdateProfile()
    {
        PlayerDataUpdate();
    }

    public void CarAsNFTGarage()
    {
        StartCoroutine(Cor_Get(Link.Link_PlayerCars(), webRequest =>
        {
            PlayerCars = JsonUtility.FromJson<CarList>(webRequest.downloadHandler.text).cars;
            CarDataLoaded = true;
        }));
    }

    public void DownloadProfileImage(string url)
    {
        StartCoroutine(Cor_Get(url, webRequest =>
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(webRequest.downloadHandler.data);
            SetProfileImageDelegate?.Invoke(texture);
        }));
    }

    public void RefreshUI()
    {
        OnRefreshUi?.Invoke();
    }

    /// <summary>
    /// Sends an authorised GET and hands a successful answer on.
    /// </summary>
    public IEnumerator Cor_Get(string url, Action<UnityWebRequest> onSuccess)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            webRequest.SetRequestHeader("Authorization", "Bearer " + token);
            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                onSuccess(webRequest);
            }
            else
            {
                Debug.LogError($"Request to {url} failed: {webRequest.error}");
            }
        }
    }

    [Serializable]
    public class CarData
    {
        public string name;
        public int level;
    }

    [Serializable]
    public class CarList
    {
        public CarData[] cars;
    }
}
