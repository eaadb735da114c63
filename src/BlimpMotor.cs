/*
 * Turns control inputs into physics forces and rotation for a player airship. Each force is
 * multiplied by Time.deltaTime and a fixed scale of 1000, and boosting spends fuel held as the
 * value of a UI slider named "Booster Slider".
 */
using UnityEngine;
using UnityEngine.UI;

public class BlimpMotor : MonoBehaviour
{
    public float mHorizontalForce = 100;
    public float mVerticalForce = 50;
    public float mTurnSpeed = 50.0f;
    public float mBoostForce = 100.0f;

    private Rigidbody mRigidBody;
    private WeaponController mWeapon;
    private float mForwardForce;
    private float mScale = 1000.0f;

    private void Awake()
    {
        this.mRigidBody = this.GetComponent<Rigidbody>();
        this.mWeapon = GetComponent<WeaponController>();
    }

    public void Accel(float input)
    {
        // Kept so Turn can tell whether the ship is reversing; with input 1, mHorizontalForce 100
        // and a 0.02 s frame the force is 2000.
        this.mForwardForce = input * mHorizontalForce * Time.deltaTime * mScale;
        this.mRigidBody.AddForce(transform.forward * mForwardForce);
    }

    public void Rise(float input)
    {
        float force = input * mVerticalForce * Time.deltaTime * mScale;
        this.mRigidBody.AddForce(transform.up * force);
    }

    public void Turn(float input)
    {
        float rotation = input * mTurnSpeed * Time.deltaTime;
        if (this.mForwardForce < 0)
        {
            // Turn direction is mirrored whenever the last Accel input was negative.
            rotation *= -1;
        }
        this.transform.Rotate(transform.up, rotation);
    }

    public void Boost(float input)
    {
        // Boost force applies whenever fuel remains; with zero input the force is simply zero.
        if (GameObject.Find("Booster Slider").GetComponent<Slider>().value > 0.0f)
        {
            float force = input * mBoostForce * Time.deltaTime * mScale;
            this.mRigidBody.AddForce(transform.forward * force);
        }
        // Fuel drains by one unit per second of boosting and refills at a quarter of that rate, up
        // to 5, when not boosting.
        if (input > 0.0f)
        {
            GameObject.Find("Booster Slider").GetComponent<Slider>().value -= Time.deltaTime;
        } else 
        {
            if (GameObject.Find("Booster Slider").GetComponent<Slider>().value < 5.0f)
            {
                GameObject.Find("Booster Slider").GetComponent<Slider>().value += (Time.deltaTime / 4.0f);
            }
        }
    }
}
