/*
 * Builds a dropdown that either lists the screen resolutions the display reports, generating one
 * button per entry from a prefab, or wires existing buttons so that clicking one copies its label
 * into the menu text. Clicking the header calls ToggleDropdownMenu to show or hide the mask, and
 * any choice hides it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDropdownMenu : MonoBehaviour {
    public Button dropdownButton;
    public GameObject dropdownMask;
    public Text menuText;
    public Button[] buttons;

    public bool isResolution;
    public GameObject buttonPrefab;
    public GameObject dropdownPanel;

    void Awake() {
        if (isResolution) {
            SetText(ResToString(Screen.currentResolution));
            Resolution[] resolutions = Screen.resolutions;
            for (int i = 0; i < Screen.resolutions.Length; i++) {
                // The loop variable is shared by every closure in a for loop, so each button
                // captures its own copy; without it every click would use the final value of i.
                int anIndex = i;

                GameObject newButton = Instantiate(buttonPrefab);
                newButton.GetComponentInChildren<Text>().text = ResToString(resolutions[i]);
                newButton.GetComponent<Button>().onClick.AddListener(() => SetResolution(anIndex));
                newButton.transform.SetParent(dropdownPanel.transform);
                // Reparenting can carry over the parent's scaling, so the scale is reset to keep
                // generated buttons at prefab size.
                newButton.transform.localScale = Vector3.one;
            }
        }
        else {
            for (int i = 0; i < buttons.Length; i++) {
                string buttonText = buttons[i].GetComponentInChildren<Text>().text;
                // buttonText is declared inside the loop, so each listener keeps the label of its
                // own button.
                buttons[i].onClick.AddListener(() => SetText(buttonText));
            }
        }

        dropdownMask.SetActive(false);
    }

	public void ToggleDropdownMenu() {
        // Moving the mask to the last sibling makes it draw above the other children of the same
        // parent.
        dropdownMask.transform.SetAsLastSibling();
        dropdownMask.SetActive(!dropdownMask.activeSelf);
	}

    public void SetText(string buttonText) {
        menuText.text = buttonText;
        dropdownMask.SetActive(false);
    }

    public void SetResolution(int index) {
        // Screen.fullScreen is passed through, so changing resolution keeps the current windowed
        // or fullscreen mode.
        Screen.SetResolution(Screen.resolutions[index].width, Screen.resolutions[index].height, Screen.fullScreen);
        menuText.text = Screen.resolutions[index].width.ToString() + " x " + Screen.resolutions[index].height.ToString();
        dropdownMask.SetActive(false);
    }

    string ResToString(Resolution res) {
        return res.width + " x " + res.height;
    }
}
