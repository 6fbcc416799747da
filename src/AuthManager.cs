/*
 * Sends sign-up and login requests as form posts to a configurable server and shows the server's
 * reply in a status label. The public button methods each start a coroutine. The coroutine builds
 * a form from the email and password fields plus the registerWith or loginWith and game values,
 * posts it to baseUrl with "/signUp" or "/login" appended, and waits for the response. On success
 * the "message" field of the JSON reply is shown; otherwise the error is logged and a fixed
 * failure text is displayed.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;


public class AuthManager : MonoBehaviour
{
    /// <summary>
    /// Paths that start with "/" are appended by plain concatenation, so a trailing slash here
    /// would produce a double slash.
    /// </summary>
    public string baseUrl;
    public TMP_InputField usernameField;
    public TMP_InputField emailField;
    public TMP_InputField passwordField;

    public TextMeshProUGUI signUpStatusText;
    public TextMeshProUGUI loginStatusText;
    /// <summary>
    /// Sent verbatim as form fields; the server interprets them.
    /// </summary>
    public string registerWith = "1";
    public string loginWith = "1";
    public string game = "racecade";

    /// <summary>
    /// Each call starts an independent coroutine, so repeated clicks send repeated requests.
    /// </summary>
    public void RegisterNewUser()
    {
        StartCoroutine(RegisterUserCoroutine());
    }


    private IEnumerator RegisterUserCoroutine()
    {

        string url = baseUrl + "/signUp";

        WWWForm form = new WWWForm();
        form.AddField("email", emailField.text);
        form.AddField("password", passwordField.text);
        form.AddField("registerWith", registerWith);
        form.AddField("game", game);

        using UnityWebRequest www = UnityWebRequest.Post(url, form);



        yield return www.SendWebRequest();

        // UnityWebRequest reports HTTP status codes of 400 and above as ProtocolError, not
        // Success. Those responses take the else branch, so a message the server returns with an
        // error status is never shown.
        if (www.result == UnityWebRequest.Result.Success)
        {
            print(www.downloadHandler.text);
            // The body is parsed as JSON only after a successful transfer.
            var output = JSON.Parse(www.downloadHandler.text);
            string statusMessage = output["message"].Value;
            signUpStatusText.text = statusMessage;

        }
        else
        {
            Debug.Log(www.error);
            signUpStatusText.text = "Signup failed! Please try again";
        }
    }

    public void LoginUser()
    {
        StartCoroutine(UserLogin());
    }

    IEnumerator UserLogin()
    {
        string url = baseUrl + "/login";

        WWWForm form = new WWWForm();
        form.AddField("email", emailField.text);
        form.AddField("password", passwordField.text);
        form.AddField("loginWith", loginWith);
        form.AddField("game", game);


        using UnityWebRequest www = UnityWebRequest.Post(url, form);


        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            var output = JSON.Parse(www.downloadHandler.text);
            string statusMessage = output["message"].Value;
            loginStatusText.text = statusMessage;

        }
        else
        {
            Debug.Log(www.error);
            loginStatusText.text = "Login failed! Please try again";
        }
    }

}
