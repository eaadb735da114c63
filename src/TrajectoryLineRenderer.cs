/*
 * Draws a predicted flight path for a projectile by stepping its motion under gravity and writing
 * each step into a LineRenderer.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class TrajectoryLineRenderer : MonoBehaviour
{
    public LineRenderer mLineRenderer;
    /// <summary>
    /// Must be set before Awake, since Awake sizes the line to this many points.
    /// </summary>
    public int mSteps;

    private Vector3 mPosition;
    private Vector3 mVelocity;

    public void Awake()
    {
        mLineRenderer = this.GetComponent<LineRenderer>();
        if (!this.mLineRenderer)
        {
            this.enabled = false;
            Debug.LogError(this.name + " line renderer component missing.");
        }
        else
        {
            this.mLineRenderer.SetVertexCount(this.mSteps);
        }
    }

    public void UpdateTrajectory(Vector3 position, Vector3 velocity)
    {
        this.mPosition = position;
        this.mVelocity = velocity;

        for (int i = 0; i < this.mSteps; i++)
        {
            mLineRenderer.SetPosition(i, mPosition);

            // Each step covers one physics tick with constant-acceleration motion, p + v·dt +
            // ½g·dt², and only then updates velocity, so the points lie on the exact parabola for
            // the given start.
            this.mPosition += this.mVelocity * Time.fixedDeltaTime + 0.5f * (Physics.gravity * Mathf.Pow(Time.fixedDeltaTime, 2));
            this.mVelocity += Physics.gravity * Time.fixedDeltaTime;
        }
    }

    public void DisableLineRenderer()
    {
        // Collapses every point onto this object's position so the line vanishes while the
        // component stays enabled.
        for (int i = 0; i < this.mSteps; i++)
        {
            mLineRenderer.SetPosition(i, this.transform.position);
        }
    }
}
