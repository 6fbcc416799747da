/*
 * Loads the scene named Multiplayer asynchronously when LoadNextScene is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartMPScene : MonoBehaviour
{
    public void LoadNextScene()
    {
        SceneManager.LoadSceneAsync("Multiplayer");
    }
}
