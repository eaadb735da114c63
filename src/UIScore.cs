/*
 * Fills one scoreboard row with a player's name, kills, deaths, score and ping as plain or colored
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScore : MonoBehaviour {
    public Text nameText;
    public Text killsText;
    public Text deathsText;
    public Text scoreText;
    public Text pingText;
    private string ownerName;

    public string OwnerName {
        get {
            return ownerName;
        }
        set {
            ownerName = value;
        }
    }

    public void SetNameText(string name) {
        // Names equal to the local player's name are shown in bold so they stand out.
        if (name == GameManager.Instance.PlayerName) {
            nameText.text = "<b>" + name + "</b>";
        }
        else
            nameText.text = name;
    }

    public void SetKillsText(int kills) {
        killsText.text = kills.ToString();
    }

    public void SetDeathsText(int deaths) {
        deathsText.text = deaths.ToString();
    }

    public void SetScoreText(int score) {
        // Score is set separately from kills and deaths rather than being computed here.
        scoreText.text = score.ToString();
    }

    public void SetPingText(int ping) {
        // Same bands as the player list: 120 shows yellow, 45 lime, and -1 shows error in red.
        if (ping >= 150)
            pingText.text = "<color='red'>" + ping.ToString() + " ms</color>";
        else if (ping >= 100)
            pingText.text = "<color='yellow'>" + ping.ToString() + " ms</color>";
        else if (ping >= 0)
            pingText.text = "<color='lime'>" + ping.ToString() + " ms</color>";
        else
            pingText.text = "<color='red'>error</color>";
    }
}
