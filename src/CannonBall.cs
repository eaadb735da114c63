/*
 * Projectile that only the owning peer simulates: on impact it damages a player or destroys a
 * computer ship, plays the explosion on every peer and removes itself across the network. A shot
 * that hits nothing is removed after mTimeout seconds.
 */
using UnityEngine;

public class CannonBall : MonoBehaviour
{
    public int mDamage = 50;
    public float mTimeout = 5;  //default value = 5
    public GameObject mExplosionPrefab;

    private NetworkView mNetworkView;
    private string mOwner = string.Empty;

    /// <summary>
    /// Sent as the second argument of TakeDamage when the ball hits a player.
    /// </summary>
    public string Owner
    {
        get { return this.mOwner; }
        set { this.mOwner = value; }
    }

    private void Awake()
    {
        this.mNetworkView = this.GetComponent<NetworkView>();
        this.StartCoroutine("DestroyByTime");
    }

    private void OnCollisionEnter(Collision other)
    {
        // Non-owning peers ignore collisions, so each hit is applied once.
        if (this.mNetworkView.isMine)
        {
            NetworkView otherNetworkView = other.gameObject.GetComponent<NetworkView>();
            if (otherNetworkView != null && other.gameObject.CompareTag("Player"))
            {
                Player player = other.gameObject.GetComponent<Player>();
                if (player != null)
                {
                    player.GetComponent<NetworkView>().RPC("TakeDamage", RPCMode.All, this.mDamage, this.mOwner);
                }
            }
            else if (otherNetworkView != null && other.gameObject.CompareTag("AI"))
            {
                AIBlimp ai = other.gameObject.GetComponent<AIBlimp>();
                if (ai != null)
                {
                    // Any hit on a ship tagged AI kills it outright; mDamage does not apply.
                    ai.GetComponent<NetworkView>().RPC("Die", RPCMode.All);
                }
            }
            // Explode is sent while the NetworkView still exists, before the object is destroyed.
            this.mNetworkView.RPC("Explode", RPCMode.All);
            // Clearing buffered RPCs first keeps peers that join later from replaying them for an
            // object that is gone.
            Network.RemoveRPCs(this.mNetworkView.viewID);
            Network.Destroy(this.gameObject);
        }
    }

    [RPC]
    private void Explode()
    {
        Instantiate(this.mExplosionPrefab, transform.position, transform.rotation);
    }

    private System.Collections.IEnumerator DestroyByTime()
    {
        yield return new WaitForSeconds(mTimeout);

        // Only the owner removes the ball; other peers wait for the network-wide destroy.
        if (this.GetComponent<NetworkView>().isMine)
        {
            Network.RemoveRPCs(this.mNetworkView.viewID);
            Network.Destroy(this.gameObject);
        }
    }
}
