using UnityEngine;

/// <summary>
/// Shows the tutorial once the player has logged in.
/// </summary>
public class EnableOrDisableTutorial : MonoBehaviour
{
    [SerializeField]
    private GameObject tutorial;

    public void ActivateTutorial()
    {
        tutorial.SetActive(true);
    }
}
