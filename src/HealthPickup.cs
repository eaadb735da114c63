/*
 * Heals a player who touches the pickup, then hides it on every peer and shows it again after
 * respawnTimer seconds at a random spot that the owning peer picks.
 */
using UnityEngine;
using System.Collections;

public class HealthPickup : MonoBehaviour
{
    public float respawnTimer = 5;
    public int healAmount = 20;

    void OnTriggerEnter(Collider other)
    {
        // Only the peer owning the pickup's NetworkView handles the touch, so the heal and hide
        // RPCs are sent once rather than by every peer.
        if (GetComponent<NetworkView>().isMine)
        {
	        // The tag is checked on the touching collider itself, while Player is looked up on its
	        // root object.
	        if (other.transform.root.GetComponent<NetworkView>() != null && other.transform.CompareTag("Player"))
	        {
	            Player player = other.transform.root.gameObject.GetComponent<Player>();
                if (player != null)
                {
                    player.GetComponent<NetworkView>().RPC("AddHealth", RPCMode.All, healAmount);
                    GetComponent<NetworkView>().RPC("Die", RPCMode.All);
                }
            }
        }
    }

    [RPC]
    public void Die()
    {
        // Disabling the collider as well keeps the hidden pickup from being collected again before
        // it reappears.
        GetComponent<MeshRenderer>().enabled = false;
        GetComponent<Collider>().enabled = false;
        StartCoroutine("Respawn", RPCMode.All);
    }
    
    IEnumerator Respawn()
    {
        yield return new WaitForSeconds(respawnTimer);

        if (GetComponent<NetworkView>().isMine)
        {
            Vector3 respawnPosition = new Vector3(Random.Range(-1800, 1800), Random.Range(400, 1200), Random.Range(-1800f, 1800f));
            transform.position = respawnPosition;
        }
        
        GetComponentInChildren<MeshRenderer>().enabled = true;
        GetComponent<Collider>().enabled = true;
    }
}
