/*
 * Removes its object after mTimeout seconds.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    public float mTimeout = 2.0f;

    private NetworkView mNetworkView;

    /// <summary>
    /// Starting the coroutine before mNetworkView is set works because the coroutine yields before
    /// reading it.
    /// </summary>
    private void Awake()
    {
        this.StartCoroutine("DestroyByTime");
        this.mNetworkView = this.GetComponent<NetworkView>();
    }

    private System.Collections.IEnumerator DestroyByTime()
    {
        yield return new WaitForSeconds(mTimeout);

        // The owning peer clears its buffered RPCs and destroys the object on all peers; other
        // peers, or objects without a NetworkView, destroy only their local copy.
        if (this.mNetworkView && this.mNetworkView.isMine)
        {
            Network.RemoveRPCs(this.mNetworkView.viewID);
            Network.Destroy(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
