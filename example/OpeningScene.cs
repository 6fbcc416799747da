using Thirdweb.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The opening scene, built in code as its Inspector wires it, where Unity would load it from the
/// scene file. The profile canvas stays hidden until the player opens it.
/// </summary>
public class OpeningScene
{
    public readonly GameObject Root = new GameObject("Opening Scene");
    public readonly GameObject ProfileCanvas = new GameObject("Profile Canvas");
    public readonly GameDataManager Data;
    public readonly New_LevelManager Levels;
    public readonly GameObject GearScreen, Tutorial, ProfileTab, InboxTab;
    public readonly AuthManager Auth;
    public readonly TextMeshProUGUI SignUpStatus, LoginStatus, Username;
    public readonly WalletConnection Wallet;
    public readonly TMP_Text WalletStatus, UserId, LowerXP, UpperXP;
    public readonly PlayerProfile Profile;
    public readonly Button Save, Exit, Edit;
    public readonly Image XPBar;
    public readonly RawImage ProfileImage;
    public readonly TMP_InputField UsernameInput;
    public string LoggedInAddress;

    public OpeningScene(string serverUrl)
    {
        Root.SetActive(false);
        ProfileCanvas.SetActive(false);

        Data = Add<GameDataManager>(Root, "GameDataManager");
        Data.Link = new LinkContainer { baseUrl = serverUrl + "/api/public/v0" };
        GearScreen = Add<Image>(Root, "Gear Loading Screen").gameObject;
        Add<LoadingCanvas>(Root, "Loading Canvas").Set("gearLoadingScreen", GearScreen).Set("loadingScreens", new[] { GearScreen });
        Levels = Add<New_LevelManager>(Root, "Level Manager");
        Tutorial = Add<Image>(Root, "Tutorial").gameObject;
        Tutorial.SetActive(false);
        Add<EnableOrDisableTutorial>(Root, "Tutorial Toggle").Set("tutorial", Tutorial);
        Add<ThirdwebManager>(Root, "ThirdwebManager");

        Auth = Add<AuthManager>(Root, "Auth Panel");
        Auth.baseUrl = serverUrl + "/api/auth";
        Auth.usernameField = Add<TMP_InputField>(Root, "Username Field");
        Auth.emailField = Add<TMP_InputField>(Root, "Email Field");
        Auth.passwordField = Add<TMP_InputField>(Root, "Password Field");
        Auth.signUpStatusText = SignUpStatus = Add<TextMeshProUGUI>(Root, "Sign Up Status");
        Auth.loginStatusText = LoginStatus = Add<TextMeshProUGUI>(Root, "Login Status");

        Wallet = Add<WalletConnection>(Root, "Wallet Panel");
        WalletStatus = Add<TextMeshProUGUI>(Root, "Wallet Status");
        Wallet.Set("apiEndPointURL", serverUrl + "/api/public/v0/login-with-thirdweb").Set("statusText", WalletStatus);
        Wallet.Link = Data.Link;
        Wallet.OnLoggedIn = new UnityEvent<string>();
        Wallet.OnLoggedIn.AddListener(address => LoggedInAddress = address);

        Profile = ProfileCanvas.AddComponent<PlayerProfile>();
        ProfileTab = Add<Image>(ProfileCanvas, "Profile Tab").gameObject;
        InboxTab = Add<Image>(ProfileCanvas, "Inbox Tab").gameObject;
        Profile.usernameText = Username = Add<TextMeshProUGUI>(ProfileCanvas, "Username");
        Profile.XPBar = XPBar = Add<Image>(ProfileCanvas, "XP Bar");
        Profile.Set("Profile", ProfileTab).Set("Inbox", InboxTab)
            .Set("SaveButton", Save = Add<Button>(ProfileCanvas, "Save"))
            .Set("ExitButton", Exit = Add<Button>(ProfileCanvas, "Exit"))
            .Set("userIDText", UserId = Add<TextMeshProUGUI>(ProfileCanvas, "User ID"))
            .Set("lowerXPText", LowerXP = Add<TextMeshProUGUI>(ProfileCanvas, "Lower XP"))
            .Set("upperXPText", UpperXP = Add<TextMeshProUGUI>(ProfileCanvas, "Upper XP"))
            .Set("profileImage", ProfileImage = Add<RawImage>(ProfileCanvas, "Profile Image"));
        UsernameEdit edit = Add<UsernameEdit>(ProfileCanvas, "Username Edit");
        edit.usernameText = Username;
        edit.usernameInput = UsernameInput = Add<TMP_InputField>(ProfileCanvas, "Username Input");
        edit.editButton = Edit = Add<Button>(ProfileCanvas, "Edit");
        edit.playerProfile = Profile;

        Root.SetActive(true);
    }

    private static T Add<T>(GameObject parent, string name) where T : Component
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent.transform);
        return gameObject.AddComponent<T>();
    }
}
