/*
 * Turns a label to face the main camera every frame and enlarges it with distance.
 */
using UnityEngine;

public class UIObjectLabel : MonoBehaviour {

    Camera cam;

    void Awake() {
        cam = Camera.main;
    }

    void Update() {
        transform.forward = cam.transform.forward;
        float distance = Vector3.Distance(transform.position, cam.transform.position) / 100f;
        // At 400 units the scale is 400/100/2 = 2; anything under 200 units stays at 1.
        transform.localScale = Vector3.one * Mathf.Clamp(distance / 2, 1f, 10f);
    }
}
