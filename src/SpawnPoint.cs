/*
 * Spawn point that reports its position and counts as open only when no player's collider lies
 * within the spawn manager's mSafeRadius.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public Vector3 Spawn()
    {
        return this.gameObject.transform.position;
    }

    public bool SafeToSpawn()
    {
        Collider[] overlapping = Physics.OverlapSphere(this.gameObject.transform.position, SpawnManager.Instance.mSafeRadius);
        if (System.Array.Exists(overlapping, collider => collider.CompareTag("Player")))
        {
            Debug.Log("Not safe to spawn");
            return false;
        }
        else
        {
            return true;
        }
    }
}
