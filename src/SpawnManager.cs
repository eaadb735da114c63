/*
 * Chooses spawn positions from the SpawnPoint objects found in the scene at Awake. Spawn shuffles
 * the points and returns the first one whose SafeToSpawn reports true. If none is safe, it returns
 * a random point's position shifted on each axis by between mMinOffset and mMaxOffset, in either
 * direction.
 */
using UnityEngine;

public class SpawnManager : MonoBehaviour {
    private static SpawnManager mInstance;
    public SpawnPoint[] mSpawnPoints;
    public float mSafeRadius = 300f;
    public int mMinOffset = 50;
    public int mMaxOffset = 100;

    //Singleton
    public static SpawnManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType<SpawnManager>();
            }
            return mInstance;
        }
    }

    void Awake()
    {
        // Only spawn points present when this object wakes are used.
        mSpawnPoints = FindObjectsOfType<SpawnPoint>();
    }

    //Finds a safe position (a position without other players in a certain radius)
    public Vector3 Spawn()
    {
        //Shuffle spawnpoints
        int[] shuffledSpawnpoints = new int[mSpawnPoints.Length];
        for (int i = 0; i < mSpawnPoints.Length; i++)
        {
            shuffledSpawnpoints[i] = i;
        }
        // Fisher–Yates shuffle. The integer Random.Range excludes its upper bound, so i + 1 lets
        // slot i swap with any index from 0 to i, itself included.
        for (int i = mSpawnPoints.Length - 1; i > 0; i--)
        {
            int rnd = Random.Range(0, i + 1);
            int temp = shuffledSpawnpoints[i];
            shuffledSpawnpoints[i] = shuffledSpawnpoints[rnd];
            shuffledSpawnpoints[rnd] = temp;
        }

        // Try the spawn locations and choose the first safe point found
        for (int i = 0; i < mSpawnPoints.Length; i++)
        {
            if (mSpawnPoints[shuffledSpawnpoints[i]].SafeToSpawn())
                return mSpawnPoints[shuffledSpawnpoints[i]].Spawn();
        }

        // If no safe spawn locations exist, just pick a random offset from a random spawn point
        float randomOffsetX = Random.Range(-mMaxOffset, mMaxOffset);
        // Pushes small offsets out to the minimum and keeps the sign: with min 50, -20 becomes
        // -50, 30 becomes 50, and 80 stays 80.
        randomOffsetX = randomOffsetX < 0 ? Mathf.Clamp(randomOffsetX, -mMaxOffset, -mMinOffset) : Mathf.Clamp(randomOffsetX, mMinOffset, mMaxOffset);
        float randomOffsetY = Random.Range(-mMaxOffset, mMaxOffset);
        randomOffsetY = randomOffsetY < 0 ? Mathf.Clamp(randomOffsetY, -mMaxOffset, -mMinOffset) : Mathf.Clamp(randomOffsetY, mMinOffset, mMaxOffset);
        float randomOffsetZ = Random.Range(-mMaxOffset, mMaxOffset);
        randomOffsetZ = randomOffsetZ < 0 ? Mathf.Clamp(randomOffsetZ, -mMaxOffset, -mMinOffset) : Mathf.Clamp(randomOffsetZ, mMinOffset, mMaxOffset);
        Vector3 offset = new Vector3(randomOffsetX, randomOffsetY, randomOffsetZ);
        // The fallback point is random and need not be safe; the offset only moves the spawn away
        // from its centre.
        return mSpawnPoints[Random.Range(0,mSpawnPoints.Length)].Spawn() + offset;
    }
}
