/*
 * Social login through an in-app wallet that is upgraded to a gas-sponsored smart wallet and then
 * registered with the game server. The Google and Apple buttons call async void wrappers that
 * await Login. Login shows a loading screen, connects and upgrades the wallet, fires OnLoggedIn,
 * posts the address, and on success opens the tutorial and hides this object. The server's reply
 * is saved to PlayerPrefs and passed to the game data and level managers. Any exception in this
 * chain, including those thrown for bad responses, is caught in Login, logged and shown in
 * statusText.
 */
using System.Collections.Generic;
using System;
using Thirdweb;
using UnityEngine;
using Thirdweb.Unity;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.Events;

public class WalletConnection : MonoBehaviour
{
    public UnityEvent<string> OnLoggedIn;

    [SerializeField]
    private string apiEndPointURL = "https://game-api.example/api/public/v0/login-with-thirdweb";

    private string responseMessage;

    public LinkContainer Link;

    private IThirdwebWallet Wallet { get; set; }
    private string Address { get; set; }
    [SerializeField]
    private TMP_Text statusText;

    private void Start()
    {
        // Runs once when this component starts.
        ThirdwebManager.Instance.Initialize();
    }

    // Needs to be async void because Unity Button.onClick does not support async Task :(
    public async void GoogleLogin()
    {
        // Login catches its own exceptions, so none escape this async void method.
        await Login(AuthProvider.Google, WalletProvider.InAppWallet);
    }

    public async void AppleLogin()
    {
        await Login(AuthProvider.Apple, WalletProvider.InAppWallet);
    }

    private async Task Login(AuthProvider authProvider, WalletProvider walletProvider)
    {
        try
        {
            LoadingCanvas.Instance.EnableGearLoadingScreen();

            // The same chainId is passed to the smart-wallet upgrade below; the two must stay
            // equal.
            var walletOptions = new WalletOptions(
                provider: walletProvider,
                chainId: 80002,
                inAppWalletOptions: new InAppWalletOptions(
                    authprovider: authProvider
                )
            );

            // connect thirdweb wallet
            Wallet = await ThirdwebManager.Instance.ConnectWallet(walletOptions);

            Debug.Log("Wallet connected.");

            var originalThirdwebAddress = await Wallet.GetAddress();

            // sponsorGas asks for gas to be sponsored for the smart wallet.
            var smartWalletOptions = new SmartWalletOptions(sponsorGas: true);
            var smartWallet = await ThirdwebManager.Instance.UpgradeToSmartWallet(
                personalWallet: Wallet,
                chainId: 80002,
                smartWalletOptions: smartWalletOptions
            );

            var smartWalletAddress = await smartWallet.GetAddress();

            // OnLoggedIn and the server both receive the personal wallet's address, not the smart
            // wallet's.
            OnLoggedIn?.Invoke(originalThirdwebAddress);
            // Awaited so the tutorial opens only after the server accepts. A failure throws here
            // and skips the rest of the try block.
            await PostWalletAddressToServer(originalThirdwebAddress);

            var tutorial = FindAnyObjectByType<EnableOrDisableTutorial>();
            tutorial.ActivateTutorial();
            this.gameObject.SetActive(false);
        }
        catch (Exception e)
        {

            HandleLoginError(e, $"{authProvider} Login failed");
        }
        finally
        {

            // Runs on both success and failure, and also hides the screen that
            // PostWalletAddressToServer turns on.
            LoadingCanvas.Instance.DisableAllLoadingScreens();
            Debug.Log("Loading screen disabled.");
        }
    }

    private void HandleLoginError(Exception e, string errorMessage)
    {
        Debug.LogError($"{errorMessage}: {e.Message}");
        statusText.text = $"{errorMessage}. Please try again.";
    }

    private async Task PostWalletAddressToServer(string walletAddress)
    {
        LoadingCanvas.Instance.EnableGearLoadingScreen();
        var data = new Dictionary<string, string>
        {
           { "address", walletAddress }
        };

        // The dictionary overload sends the entries as form fields.
        using (UnityWebRequest webRequest = UnityWebRequest.Post(apiEndPointURL, data))
        {

            var sentRequest = await SendWebRequestAsync(webRequest);

            // Success excludes HTTP errors of 400 and above, which land in the outer else. Inside
            // this branch, any code other than 200 or 201, such as 204, is thrown as unexpected.
            if (sentRequest.result == UnityWebRequest.Result.Success)
            {
                int responseCode = (int)webRequest.responseCode;
                string responseText = webRequest.downloadHandler.text;

                if (responseCode == 200 || responseCode == 201)
                {
                    // Parse the response to get all necessary data
                    var userData = JsonUtility.FromJson<PlayerData_Req>(responseText);

                    // Save all required data to PlayerPrefs
                    SaveUserData(walletAddress, userData);

                    // Login hides this object as well once this method returns.
                    this.gameObject.SetActive(false);
                }
                else
                {
                    Debug.LogError($"Failed to send wallet address: {sentRequest.error}");
                    LoadingCanvas.Instance.DisableAllLoadingScreens();
                    throw new Exception($"Unexpected response code {responseCode}");
                }
            }
            else
            {
                Debug.LogError($"Request failed: {sentRequest.error}");
                // The exception propagates to Login's catch, which reports it through
                // HandleLoginError.
                throw new Exception(sentRequest.error);
            }
        }
    }

    /// <summary>
    /// Persists the session, then pushes it into the managers. The token is set before DataHolder,
    /// and DataHolder is set before the calls that read from it.
    /// </summary>
    private void SaveUserData(string walletAddress, PlayerData_Req userData)
    {

        PlayerPrefs.SetString("WalletAddress", walletAddress);
        PlayerPrefs.SetString("UserName", userData.data.username);
        PlayerPrefs.SetString("Token", userData.access_token);
        PlayerPrefs.SetString("UserId", userData.data._id);
        PlayerPrefs.SetString("UserProgressId", userData.data.user_progress_id);
        PlayerPrefs.SetInt("Loaded", 1);
        // Writes the preferences to storage now rather than waiting for the application to quit.
        PlayerPrefs.Save();

        GameDataManager.instance.SetToken(userData.access_token);
        GameDataManager.instance.DataHolder = userData;
        New_LevelManager.Instance.ReqPlayerLevelData();
        // Reads img_url from the DataHolder assigned just above.
        GameDataManager.instance.DownloadProfileImage(GameDataManager.instance.DataHolder.data.img_url);
        GameDataManager.instance.PlayerDataUpdate();
        GameDataManager.instance.RefreshUI();
    }

    /// <summary>
    /// Turns the request's completed event into an awaitable Task that returns the same request
    /// object. The task finishes on success and on failure alike, so callers must check result. It
    /// has no timeout of its own and completes only when the operation does.
    /// </summary>
    private Task<UnityWebRequest> SendWebRequestAsync(UnityWebRequest request)
    {
        var tcs = new TaskCompletionSource<UnityWebRequest>();

        request.SendWebRequest().completed += asyncOperation =>
        {
            tcs.SetResult(request); // Complete the task when the request finishes
        };

        return tcs.Task;
    }
}
