using UnityEngine;

/// <summary>
/// Shows the gear loading screen while the game waits on the server, and hides the loading screens.
/// </summary>
public class LoadingCanvas : MonoBehaviour
{
    public static LoadingCanvas Instance;

    [SerializeField]
    private GameObject gearLoadingScreen;
    [SerializeField]
    private GameObject[] loadingScreens;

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

    public void EnableGearLoadingScreen()
    {
        gearLoadingScreen.SetActive(true);
    }

    public void DisableAllLoadingScreens()
    {
        foreach (GameObject screen in loadingScreens)
        {
            screen.SetActive(false);
        }
    }
}
