/*
 * Camera rig on a child object of the player's blimp. It turns its own transform (yaw, and pitch
 * within limits), which the weapon reads to aim the cannon, and zooms the camera that the player
 * parented under its camera slot nearer or farther within limits.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float mTurnSpeed = 100.0f;
    public float mMinPitch = -45.0f;
    public float mMaxPitch = 60.0f;
    public float mZoomSpeed = 200.0f;
    public float mMinDistance = 30.0f;
    public float mMaxDistance = 200.0f;

    private Camera mCamera;
    private float mYaw;
    private float mPitch;

    //public properties
    public Camera Camera { get { return this.mCamera; } }

    /// <summary>
    /// Called by Player.Awake once the main camera sits under the camera slot
    /// </summary>
    public void SetCamera()
    {
        this.mCamera = GetComponentInChildren<Camera>();
    }

    public void HandleRotationMovement(float horizontal, float vertical)
    {
        this.mYaw += horizontal * this.mTurnSpeed * Time.deltaTime;
        this.mPitch = Mathf.Clamp(this.mPitch - vertical * this.mTurnSpeed * Time.deltaTime, this.mMinPitch, this.mMaxPitch);
        this.transform.localRotation = Quaternion.Euler(this.mPitch, this.mYaw, 0f);
    }

    public void Zoom(float input)
    {
        if (this.mCamera == null)
        {
            return;
        }
        // the camera looks along +z from behind the slot, so a nearer camera has a smaller negative z
        Vector3 position = this.mCamera.transform.localPosition;
        position.z = Mathf.Clamp(position.z + input * this.mZoomSpeed * Time.deltaTime, -this.mMaxDistance, -this.mMinDistance);
        this.mCamera.transform.localPosition = position;
    }
}
