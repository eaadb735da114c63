/*
 * Shows the out-of-bounds warning when the local player's own ship leaves this trigger volume and
 * hides it when the ship comes back in. Ships owned by other peers fail the isMine check, so each
 * player sees only their own warning.
 */
using UnityEngine;

public class Boundary : MonoBehaviour
{
    public GameObject outOfBoundUI;

    void OnTriggerExit(Collider col)
    {
        if (col.transform.root.GetComponent<NetworkView>() != null && col.transform.root.CompareTag("Player")
                                                                    && col.transform.root.GetComponent<NetworkView>().isMine)
        {
            Debug.Log("Out of Bound!");
            outOfBoundUI.SetActive(true);
        }
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.transform.root.GetComponent<NetworkView>() != null && col.transform.root.CompareTag("Player")
            && col.transform.root.GetComponent<NetworkView>().isMine)
        {
            Debug.Log("Not out of bound anymore!");
            outOfBoundUI.SetActive(false);
        }
    }
}
