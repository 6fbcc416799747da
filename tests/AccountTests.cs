/*
 * Drives the opening scene's account flows against a local game server: e-mail sign-up and log-in,
 * wallet log-in through Google or Apple, the profile canvas with its tabs, username edits, logout
 * and the multiplayer garage. Each test sets fields or invokes buttons and events on the scene,
 * then advances the engine with Engine.Frame or Engine.Run before it checks labels, PlayerPrefs
 * and which objects are active. LogInAndOpenProfile and OpenGarage both begin with a Google wallet
 * log-in, so their later steps work on a player the server has made.
 */
using System;
using System.Linq;
using GameServerStub;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AccountTests : EngineTest, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server and scene, and
    /// Dispose stops that server afterwards.
    /// </summary>
    private readonly GameServer server = new GameServer();
    private readonly OpeningScene scene;

    public AccountTests()
    {
        // The scene is pointed at this server's Url, so its requests go to the server made above.
        scene = new OpeningScene(server.Url);
    }

    public void Dispose() => server.Dispose();

    /// <summary>
    /// Fills the auth form, clicks, and runs one frame before reading the status label, which one
    /// frame is expected to be enough to update.
    /// </summary>
    private string Send(Action click, string email, string password)
    {
        scene.Auth.emailField.text = email;
        scene.Auth.passwordField.text = password;
        click();
        Engine.Frame();
        // Delegates compare equal by target and method, so this holds only when the caller passed
        // scene.Auth.RegisterNewUser; any other click reads LoginStatus.
        return click == scene.Auth.RegisterNewUser ? scene.SignUpStatus.text : scene.LoginStatus.text;
    }

    private void LogInAndOpenProfile()
    {
        Engine.Frame();
        scene.Wallet.GoogleLogin();
        Engine.Run(1);
        // These values give the profile test its numbers: 100 and 300 on the end labels and a 0.5
        // bar, which is (200 − 100) / (300 − 100).
        scene.Data.DataHolder.data.player_profile.xp = new PlayerData_Req.XP { previous_xp_reward = 100, current_xp = 200, next_xp_reward = 300 };
        scene.ProfileCanvas.SetActive(true);
        Engine.Run(1);
    }

    [Fact]
    public void SignUpAndLogInShowTheServersAnswer()
    {
        Assert.Equal("Account created for a@b.test", Send(scene.Auth.RegisterNewUser, "a@b.test", "secret1"));
        // The same e-mail a second time is refused, and so is an empty password on a new e-mail.
        Assert.Equal("Signup failed! Please try again", Send(scene.Auth.RegisterNewUser, "a@b.test", "secret1"));
        Assert.Equal("Signup failed! Please try again", Send(scene.Auth.RegisterNewUser, "c@d.test", ""));
        Assert.Equal("Welcome back, a@b.test", Send(scene.Auth.LoginUser, "a@b.test", "secret1"));
        Assert.Equal("Login failed! Please try again", Send(scene.Auth.LoginUser, "a@b.test", "wrong"));
    }

    [Fact]
    public void WalletLogInSavesThePlayerTheServerMade()
    {
        // A frame runs before the log-in; in FailedSignInIsShown a log-in before any frame fails
        // at once.
        Engine.Frame();
        scene.Wallet.GoogleLogin();
        Engine.Run(1);

        // After one Run the address, name, id, token and progress id are expected saved, level 1
        // progress loaded, and the tutorial shown while the wallet panel and gear screen are
        // hidden.
        Assert.StartsWith("0x", scene.LoggedInAddress);
        Assert.Equal(scene.LoggedInAddress, PlayerPrefs.GetString("WalletAddress"));
        Assert.Equal("Player1", PlayerPrefs.GetString("UserName"));
        Assert.Equal(scene.Data.DataHolder.data._id, PlayerPrefs.GetString("UserId"));
        Assert.Equal(scene.Data.GetToken(), scene.Data.DataHolder.access_token);
        Assert.Equal(1, PlayerPrefs.GetInt("Loaded"));
        Assert.Equal(PlayerPrefs.GetString("UserProgressId"), scene.Levels.PlayerLevelData._id);
        Assert.Equal(1, scene.Levels.PlayerLevelData.level);
        Assert.True(scene.Tutorial.activeSelf);
        Assert.False(scene.Wallet.gameObject.activeSelf || scene.GearScreen.activeSelf);

        string googleAddress = scene.LoggedInAddress;
        // A second log-in with Apple makes a new player: its address differs, and the server names
        // it Player2.
        scene.Wallet.AppleLogin();
        Engine.Run(1);
        Assert.NotEqual(googleAddress, PlayerPrefs.GetString("WalletAddress"));
        Assert.Equal("Player2", scene.Data.DataHolder.data.username);
    }

    [Fact]
    public void FailedSignInIsShown()
    {
        // No frame has run yet, so these log-ins are expected to fail with their message straight
        // away, without running the engine, and no address is kept.
        scene.Wallet.GoogleLogin();
        Assert.Equal("Google Login failed. Please try again.", scene.WalletStatus.text);
        scene.Wallet.AppleLogin();
        Assert.Equal("Apple Login failed. Please try again.", scene.WalletStatus.text);
        Assert.False(scene.GearScreen.activeSelf);
        Assert.Null(scene.LoggedInAddress);

        Engine.Frame();
        // Set assigns apiEndPointURL by name and returns the wallet for the chained call; against
        // this path the log-in is expected to fail, the wallet panel stays open, neither tutorial
        // nor gear screen shows, and no token is stored.
        scene.Wallet.Set("apiEndPointURL", server.Url + "/api/public/v0/unknown").GoogleLogin();
        Engine.Run(1);
        Assert.Equal("Google Login failed. Please try again.", scene.WalletStatus.text);
        Assert.True(scene.Wallet.gameObject.activeSelf && !scene.Tutorial.activeSelf && !scene.GearScreen.activeSelf);
        Assert.Equal("", PlayerPrefs.GetString("Token"));
    }

    [Fact]
    public void ProfileShowsThePlayerAndResetsToTheProfileTab()
    {
        LogInAndOpenProfile();

        Assert.Equal(new[] { "Player1", "100001", "100", "300" }, new[] { scene.Username.text, scene.UserId.text, scene.LowerXP.text, scene.UpperXP.text });
        Assert.Equal(0.5f, scene.XPBar.fillAmount);
        Assert.Equal(1, ((Texture2D)scene.ProfileImage.texture).width);
        // Each tab click shows one tab and hides the other; deactivating the canvas brings back
        // the profile tab, also when it is reopened after the inbox was chosen.
        scene.Profile.Clicked_Inbox();
        Assert.True(scene.InboxTab.activeSelf && !scene.ProfileTab.activeSelf);
        scene.Profile.Clicked_Profile();
        Assert.True(scene.ProfileTab.activeSelf && !scene.InboxTab.activeSelf);
        scene.Profile.Clicked_Inbox();
        scene.ProfileCanvas.SetActive(false);
        Assert.True(scene.ProfileTab.activeSelf && !scene.InboxTab.activeSelf);
        scene.ProfileCanvas.SetActive(true);
        scene.Profile.Clicked_Inbox();
        scene.ProfileCanvas.SetActive(false);
        scene.ProfileCanvas.SetActive(true);
        Assert.True(scene.ProfileTab.activeSelf && !scene.InboxTab.activeSelf);
    }

    [Fact]
    public void ChangedUsernameIsSavedSentAndShown()
    {
        LogInAndOpenProfile();
        // Edit copies the current name into the input and swaps the name label for the input
        // field.
        scene.Edit.onClick.Invoke();
        Assert.Equal("Player1", scene.UsernameInput.text);
        Assert.True(scene.UsernameInput.gameObject.activeSelf && !scene.Username.gameObject.activeSelf);

        // Submitting saves the name to PlayerPrefs at once and disables Save and Exit; after one
        // Run the gear screen shows, and after three more the name is in the game data and the
        // label, the buttons are enabled again and the gear screen is hidden.
        scene.UsernameInput.onSubmit.Invoke("Speedy");
        Assert.Equal("Speedy", PlayerPrefs.GetString("UserName"));
        Assert.False(scene.Save.interactable || scene.Exit.interactable);
        Engine.Run(1);
        Assert.True(scene.GearScreen.activeSelf);
        Engine.Run(3);
        Assert.Equal("Speedy", scene.Data.DataHolder.data.username);
        Assert.Equal("Speedy", scene.Username.text);
        Assert.True(scene.Save.interactable && scene.Exit.interactable && !scene.GearScreen.activeSelf);
    }

    [Fact]
    public void UsernameIsNotSentWhenEmptyOrWithoutGameData()
    {
        LogInAndOpenProfile();
        // An empty name logs an error and leaves Player1 in the data, with the buttons enabled and
        // no gear screen after four Runs.
        scene.UsernameInput.onSubmit.Invoke("");
        Engine.Run(4);
        Assert.Contains("Error: Username is empty!", Engine.Logs);
        Assert.Equal("Player1", scene.Data.DataHolder.data.username);
        Assert.True(scene.Save.interactable && scene.Exit.interactable && !scene.GearScreen.activeSelf);
        // With the object holding the game data destroyed, a submit logs a different error and
        // still leaves Save and Exit enabled.
        UnityEngine.Object.Destroy(scene.Data.gameObject);
        scene.UsernameInput.onSubmit.Invoke("Speedy");
        Assert.Contains("Error: GameDataManager is not initialized!", Engine.Logs);
        Assert.True(scene.Save.interactable && scene.Exit.interactable);
    }

    [Fact]
    public void LogOutForgetsThePlayerAndLoadsTheFirstScene()
    {
        LogInAndOpenProfile();
        // The inbox is chosen first, so the check below shows logout also returning to the profile
        // tab.
        scene.Profile.Clicked_Inbox();
        scene.Profile.Logout();

        // Logout empties each of these keys, hides the canvas and loads the scene with build index
        // 0.
        foreach (string key in new[] { "Token", "UserName", "UserId", "UserProgressId", "WalletAddress" })
            Assert.Equal("", PlayerPrefs.GetString(key));
        Assert.False(scene.ProfileCanvas.activeSelf);
        Assert.True(scene.ProfileTab.activeSelf && !scene.InboxTab.activeSelf);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void GarageShowsTheFirstOwnedCarAtItsLevel()
    {
        // The server gives the car level 1, so stats entry 1 (25, 5, 40, 60) is shown: 180 is 7.2
        // × 25 and 72 is 14.4 × 5, while handling and health show unchanged; at level 0 entry 0
        // gives 7.2 × 10 = 72, 14.4 × 2 = 28.8 shown as 29, then 20 and 45.
        var (car, icon, fills, texts) = OpenGarage(true);
        Assert.Same(car.carIcon, icon.sprite);
        Assert.Equal(Color.white, icon.color);
        Assert.Equal(new[] { 0.889, 1, 0.8, 0.667 }, fills.Select(f => Math.Round(f.fillAmount, 3)));
        Assert.Equal(new[] { "180", "72", "40", "60" }, texts.Select(t => t.text));
        car.CarLevel = 0;
        // RefreshUI is called directly, with no frame run, and the labels are read at once.
        scene.Data.RefreshUI();
        Assert.Equal(new[] { "72", "29", "20", "45" }, texts.Select(t => t.text));
    }

    [Fact]
    public void GarageFindsASpawnManagerThatWakesAfterIt()
    {
        // The SpawnManager here sits on a separate object activated after the garage, and the
        // garage is still expected to find it and show the same stats.
        var (_, _, _, texts) = OpenGarage(true, spawnManagerAfterGarage: true);
        Assert.Equal(new[] { "180", "72", "40", "60" }, texts.Select(t => t.text));
    }

    [Fact]
    public void GarageWithoutCarsShowsNothing()
    {
        // With no car given by the server, every label shows "--", each bar is empty and the icon
        // is black.
        var (_, icon, fills, texts) = OpenGarage(false);
        Assert.All(texts, t => Assert.Equal("--", t.text));
        Assert.All(fills, f => Assert.Equal(0, f.fillAmount));
        Assert.Equal(Color.black, icon.color);
    }

    /// <summary>
    /// Logs in, optionally has the server give the player the Falcon at level 1, then builds a
    /// SpawnManager listing that one car and a MultiplayerGarage wired by field name to an icon,
    /// four bars and four labels.
    /// </summary>
    private (Car, Image, Image[], TextMeshProUGUI[]) OpenGarage(bool ownsCar, bool spawnManagerAfterGarage = false)
    {
        Engine.Frame();
        scene.Wallet.GoogleLogin();
        Engine.Run(1);
        if (ownsCar) server.GiveCar(scene.LoggedInAddress, "Falcon", 1);
        var stats = new[] { new CarStats { topSpeed = 10, accleration = 2, handling = 20, maxHealth = 45 }, new CarStats { topSpeed = 25, accleration = 5, handling = 40, maxHealth = 60 } };
        var car = new Car { name = "Falcon", carIcon = new Sprite(), carstatsHolder = new CarStatsHolder { level = stats } };
        // Both components go on one inactive object unless spawnManagerAfterGarage is set, when
        // the SpawnManager gets its own; activating the garage before cars sets which one wakes
        // first.
        GameObject garage = Inactive("Garage"), cars = spawnManagerAfterGarage ? Inactive("Cars") : garage;
        cars.AddComponent<SpawnManager>().Set("allCars", new[] { car });
        Image icon = Widget<Image>();
        Image[] fills = { Widget<Image>(), Widget<Image>(), Widget<Image>(), Widget<Image>() };
        TextMeshProUGUI[] texts = { Widget<TextMeshProUGUI>(), Widget<TextMeshProUGUI>(), Widget<TextMeshProUGUI>(), Widget<TextMeshProUGUI>() };
        garage.AddComponent<MultiplayerGarage>().Set("G_CarImage", icon)
            .Set("G_topSpeed", fills[0]).Set("G_acceleration", fills[1]).Set("G_handeling", fills[2]).Set("G_durability", fills[3])
            .Set("t_Speed", texts[0]).Set("t_Acceleration", texts[1]).Set("t_Handeling", texts[2]).Set("t_Durability", texts[3]);
        garage.SetActive(true);
        cars.SetActive(true);
        // One Run follows activation so the garage has filled its widgets before they are returned
        // and read.
        Engine.Run(1);
        return (car, icon, fills, texts);
    }
}
