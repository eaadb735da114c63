/*
 * Shows one server list entry with its name, address and player count, and joins that server when
 * asked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHost : MonoBehaviour {
	public Text gameNameIP;
	public Text gameCapacity;

	private HostData hostData;

	public void SetHostData(HostData data) {
		hostData = data;

		string connectedPlayers = data.connectedPlayers + "/" + data.playerLimit;
		string gameName = data.gameName;
		string gameIP = string.Empty;
		// Each pass overwrites gameIP, so only the last address is shown, and an empty ip array
		// leaves it blank.
		for (int i = 0; i < data.ip.Length; i++) {
			gameIP = data.ip[i] + ":" + data.port;
		}

		gameNameIP.text = gameName + " IP: " + gameIP;
		gameCapacity.text = connectedPlayers;

		// Only an exact match counts as full, so 8/8 shows red and 7/8 green.
		if (data.connectedPlayers == data.playerLimit)
			gameCapacity.color = Color.red;
		else
			gameCapacity.color = Color.green;
	}

	public void JoinServer() {
		// Uses the data stored by SetHostData, so that call must come first.
		ServerManager.Instance.Connect(hostData);
	}
}
