/*
 * Spawn point that reports its position and counts as open only when no collider at all lies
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
        if (overlapping.Length > 0)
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
