using System;
using GameServerStub;
using UnityEngine;

// Plays the host's part: starts the engine and the game server stand-ins, loads the opening scene,
// and plays the opening as a user would, printing what the screens show.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- EMAIL PASSWORD");
    return 1;
}

using var server = new GameServer();
Engine.Reset();
var scene = new OpeningScene(server.Url);
Engine.Frame();

scene.Auth.emailField.text = args[0];
scene.Auth.passwordField.text = args[1];
scene.Auth.RegisterNewUser();
Engine.Run(1);
Console.WriteLine($"Sign Up:  {scene.SignUpStatus.text}");
scene.Auth.LoginUser();
Engine.Run(1);
Console.WriteLine($"Log In:   {scene.LoginStatus.text}");

scene.Wallet.GoogleLogin();
Engine.Run(1);
Console.WriteLine($"Wallet:   {scene.LoggedInAddress} {scene.WalletStatus.text}");
Console.WriteLine($"Tutorial: {(scene.Tutorial.activeSelf ? "shown" : "hidden")}");

scene.ProfileCanvas.SetActive(true);
Engine.Run(1);
Console.WriteLine($"Profile:  {scene.Username.text} (ID {scene.UserId.text}), XP {scene.LowerXP.text} to {scene.UpperXP.text}, bar {scene.XPBar.fillAmount:P0}");
var image = scene.ProfileImage.texture as Texture2D;
Console.WriteLine($"Image:    {(image == null ? "none" : $"{image.width}x{image.height}")}");
return 0;
