/*
 * Fills one row of the player list with name, ping and a kick button that is only usable on the
 * host for other players.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayer : MonoBehaviour {
    public Text nameText;
    public Text pingText;
    public Button kickButton;
    private NetworkPlayer owner;
    private string ownerName;

    public NetworkPlayer Owner {
        get {
            return owner;
        }
        set {
            owner = value;
        }
    }

    public string OwnerName {
        get {
            return ownerName;
        }
        set {
            ownerName = value;
        }
    }

    void Awake() {
        // Clients never get the kick button; only the host can remove players.
        if (Network.isClient)
            kickButton.gameObject.SetActive(false);
    }

    public void SetNameText(string name) {
        // The local player's row is bolded and loses its kick button, so nobody can kick
        // themselves.
        if (name == GameManager.Instance.PlayerName) {
            nameText.text = "<b>" + name + "</b>";
            //disable the kick button
            kickButton.gameObject.SetActive(false);
        }
        else
            nameText.text = name;
    }

    public void SetPingText(int ping) {
        // Pings of 150 or more show red, 100 to 149 yellow, 0 to 99 lime; a negative value shows
        // error.
        if (ping >= 150)
            pingText.text = "<color='red'>" + ping.ToString() + " ms</color>";
        else if (ping >= 100)
            pingText.text = "<color='yellow'>" + ping.ToString() + " ms</color>";
        else if (ping >= 0)
            pingText.text = "<color='lime'>" + ping.ToString() + " ms</color>";
        else
            pingText.text = "<color='red'>error</color>";
    }


    public void Kick() {
        // Owner must be assigned before this runs, since it is the value passed to the kick
        // request.
        ServerManager.Instance.KickPlayer(owner);
    }
}
