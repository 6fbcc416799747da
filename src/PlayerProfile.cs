/*
 * Drives a persistent profile panel that reads the player's name, ID and XP from GameDataManager's
 * held data and switches between profile and inbox views. Start fills the view, asks
 * GameDataManager to download the profile image and registers SetProfileImage to receive it.
 * Saving posts the displayed username with the stored access token. On success it asks
 * GameDataManager to update and refresh, then redraws. Logout removes saved account keys and
 * reloads the first scene.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerProfile : MonoBehaviour
{
    GameDataManager gameDataManager;
    [Header("Top Section")]

    [SerializeField]
    private GameObject Profile;

    [SerializeField]
    private GameObject Inbox;

    [SerializeField]
    private Button ExitButton, SaveButton;
    public TMP_Text usernameText;
    [SerializeField]
    private TMP_Text userIDText, lowerXPText, upperXPText; 
    public Image XPBar;


    public static PlayerProfile instance;
    [Header("Bottom Section")]
    [SerializeField]
    GameObject UserNameChangeCanvas;
    [SerializeField]
    TextMeshProUGUI Txt_ProfileName;
    [SerializeField]
    RawImage profileImage;


    private void Awake()
    {
        // Marks this object to survive scene loads; any later copy finds instance already set and
        // destroys itself.
        DontDestroyOnLoad(this.gameObject);
        if (instance == null) 
        {
            instance = this;
        }

        else 
        {
            Destroy(gameObject);
        }
        // Init still runs on a copy being destroyed, since Destroy only takes effect at the end of
        // the frame.
        Init();
    }



    // Start is called before the first frame update
    void Start()
    {
        // Awake never sets the field, so the singleton is taken here before it is used.
        if (gameDataManager == null)
            gameDataManager = GameDataManager.instance;

        DisplayPlayerDetails();
        gameDataManager.DownloadProfileImage(gameDataManager.DataHolder.data.img_url);

        // Assignment replaces any callback set earlier on this delegate rather than adding to it.
        gameDataManager.SetProfileImageDelegate = SetProfileImage;

    }


    void OnEnable()
    {
       
        Init();
    }

    private void OnDisable()
    {
        // Disabling also resets the panels, so the profile view, not the inbox, shows on the next
        // activation.
        Init();
    }



    void Init()
    {
        Inbox.SetActive(false);
        Profile.SetActive(true);
    }

    public void DisplayPlayerDetails()
    {
        gameDataManager = GameDataManager.instance;

        usernameText.text = gameDataManager.DataHolder.data.username;
        userIDText.text = gameDataManager.DataHolder.data.user_id;

        float currentXP = gameDataManager.DataHolder.data.player_profile.xp.current_xp;
        float nextXP = gameDataManager.DataHolder.data.player_profile.xp.next_xp_reward;
        float prevXP = gameDataManager.DataHolder.data.player_profile.xp.previous_xp_reward;

        // The lower and upper labels show the XP band's bounds, matching the bar's empty and full
        // ends.
        lowerXPText.text = prevXP.ToString();
        upperXPText.text = nextXP.ToString();



        // Progress within the current XP band, e.g. prev 100, next 300, current 200 gives 0.5;
        // equal prev and next (no band left) shows a full bar.
        float xpProgress = nextXP == prevXP ? 1f : (currentXP - prevXP) / (nextXP - prevXP);
        XPBar.fillAmount = xpProgress;
    }

    void SetProfileImage(Texture2D texture)
    {
        profileImage.texture = texture;
    }

    public void Clicked_Profile()
    {
        Profile.SetActive(true);
        Inbox.SetActive(false);
    }
    public void Clicked_Inbox()
    {
        Profile.SetActive(false);
        Inbox.SetActive(true);
    }
    public void SendUserName()
    {
        Debug.Log(".........................................................Button Triggered");

        StartCoroutine(Cor_SendUserName());
    }

  


    IEnumerator Cor_SendUserName()
    {

        // Both buttons stay disabled during the request and are re-enabled on every exit: missing
        // manager, empty name, success and failure.
        if (SaveButton != null) SaveButton.interactable = false;
        if (ExitButton != null) ExitButton.interactable = false;

        

        gameDataManager = GameDataManager.instance;
        if (gameDataManager == null)
        {
            Debug.LogError("GameDataManager is not initialized!");
            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            yield break;
        }

        WWWForm form = new WWWForm();
        // Sends the shown label's text, not an input field's; a null label yields an empty name,
        // which is rejected below.
        string username = usernameText != null ? usernameText.text : "";
        form.AddField("username", username);

       

   
        
        if (string.IsNullOrEmpty(username))
        {
            Debug.LogError("Username is empty!");
            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            yield break;
        }

        using UnityWebRequest webRequest = UnityWebRequest.Post(gameDataManager.Link.Link_SaveProfileImage() + gameDataManager.DataHolder.data._id, form);
        // The endpoint is the manager's link plus the player's _id, and the stored access token
        // goes in as a Bearer header. The using declaration disposes the request when the
        // coroutine ends.
        webRequest.SetRequestHeader("Authorization", "Bearer " + gameDataManager.DataHolder.access_token);


        // Suspends the coroutine until the server replies or the request fails.
        yield return webRequest.SendWebRequest();

      
        // The loading screen appears only after the reply arrives and is hidden again on both
        // branches below.
        LoadingCanvas.Instance.EnableGearLoadingScreen();


        // Success needs both a completed transfer and status exactly 200; any other code, e.g.
        // 201, takes the failure branch.
        if (webRequest.result == UnityWebRequest.Result.Success && webRequest.responseCode == 200)
        {
            
            Debug.Log("......Player Profile API Called Sucessfull");
            gameDataManager.UpdateProfile();
            gameDataManager.RefreshUI();
            // A fixed three-second wait comes before redrawing, with the loading screen and
            // disabled buttons still showing.
            yield return new WaitForSeconds(3);

            DisplayPlayerDetails();

            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            LoadingCanvas.Instance.DisableAllLoadingScreens();

        }
        else
        {
            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            LoadingCanvas.Instance.DisableAllLoadingScreens();
        }



    }

    public void Logout()
    {
        // Clear PlayerPrefs
        PlayerPrefs.DeleteKey("Token");
        // Only these account keys are removed; other PlayerPrefs entries remain.
        PlayerPrefs.DeleteKey("UserName");
        PlayerPrefs.DeleteKey("UserId");
        PlayerPrefs.DeleteKey("UserProgressId");
        PlayerPrefs.DeleteKey("WalletAddress");
        PlayerPrefs.Save();

        // Hidden before loading build index 0; as a DontDestroyOnLoad object it survives that
        // load, still inactive.
        gameObject.SetActive(false);

        // Load the start scene
        SceneManager.LoadScene(0);
    }





    public class empty
    {
        public string result;
    }

    
}
