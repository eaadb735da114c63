/*
 * Gives other scripts one shared handle to this component, searching the scene only while no
 * instance is cached.
 */
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    private static HUDManager instance;

    public static HUDManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<HUDManager>();
            }
            return instance;
        }
    }

	// Use this for initialization
	void Awake () {}
}
