using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggles between the username label and an input field, and forwards the submitted name to
/// PlayerProfile.
/// </summary>
public class UsernameEdit : MonoBehaviour
{
    public TextMeshProUGUI usernameText;  // Use TextMeshProUGUI for proper text rendering
    public TMP_InputField usernameInput;
    public Button editButton;
    public PlayerProfile playerProfile;  // Reference to the PlayerProfile script attached to the ProfileCanvas

    void Start()
    {
        // Hide the input field initially
        usernameInput.gameObject.SetActive(false);
        // Listeners are added in Start, so if Start ran twice each click would fire twice.
        editButton.onClick.AddListener(EnableEditing);
        usernameInput.onSubmit.AddListener(SaveUsername);  // Save when Enter is pressed
    }

    void EnableEditing()
    {
        usernameInput.text = usernameText.text;  // Make sure it's showing the current username
        usernameText.gameObject.SetActive(false);  // Hide the TextMeshPro text
        usernameInput.gameObject.SetActive(true);  // Show the input field for editing
        usernameInput.ActivateInputField();  // Focus on the input field
    }

    /// <summary>
    /// Empty input is still stored and shown here; only SendUserName rejects an empty name.
    /// </summary>
    void SaveUsername(string newUsername)
    {
        PlayerPrefs.SetString("UserName", newUsername);  // Save the new username in PlayerPrefs
        PlayerPrefs.Save();  // Make sure it's saved

        usernameText.text = newUsername;  // Update the TextMeshPro text
        usernameInput.gameObject.SetActive(false);  // Hide input, show text
        usernameText.gameObject.SetActive(true);

        // Call SendUserName in PlayerProfile when enabling or resetting the username
        if (playerProfile != null)
        {
            // Must run after the label update, since SendUserName reads the name from the label.
            playerProfile.SendUserName();
        }
        else
        {
            Debug.LogWarning("PlayerProfile reference is missing in UsernameEdit!");
        }
    }
}
