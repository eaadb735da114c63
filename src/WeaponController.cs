using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeaponController : MonoBehaviour
{
    public GameObject mCannon; // mesh structure
    public Transform mCannonShotSpot;
    public GameObject mCannonBallPrefab;
    public GameObject mShotSmokePrefab;
    public float maxShotForce = 5000f; // max charge

    public AudioSource mSoundSource;
    public AudioClip mShootSound;
    public AudioClip mReloadSound;

    private Text bulletCount;

    public int mAmmoCount;
    public int mMaxAmmoCount = 5; 
    public float mCannonCooldownTime = 1f;
    public float mManualReloadTime = 1f;
    public float mAutoReloadTime = 2f;

    private float mChargeTime;
    private bool mIsCharging;
    private bool mIsReloading;
    private bool mCanShoot = true;

    /// <summary>
    /// Gets a value indicating whether this instance is charging.
    /// </summary>
    public bool IsCharging { get { return this.mIsCharging; } }
    public float ChargeTime { get { return this.mChargeTime; } }

    private void Awake()
    {
        mAmmoCount = mMaxAmmoCount;
        bulletCount = GameObject.Find("BulletCount").GetComponent<Text>() ;
        bulletCount.text = "Ammo : " + mAmmoCount.ToString();
    }

    ///// <summary>
    ///// Called once per frame
    ///// </summary>
    private void Update()
    {
        if (!GetComponent<NetworkView>().isMine)
        {
            return;
        }
        this.AimCannon();
    }

    //passing mouse y vector to weapon
    private void AimCannon()
    {
        //just vertical
        Vector3 cannonEuler = GetComponent<Player>().CameraController.transform.localEulerAngles;
        cannonEuler.x = 0f;
        cannonEuler.z = 0f;

        mCannon.transform.localEulerAngles = cannonEuler;
    }

    /// <summary>
    /// Charges the cannon, called in update
    /// </summary>
    /// <param name="input">Input.</param>
    public void Charge(float input)
    {
        // if input is greater than 0.1 then charge the cannon..and not shooted
        // for reaction time after using the shoot.. mCanShoot Flag will be disabled
        if (input > 0.1f && mCanShoot && mAmmoCount > 0)
        {
            this.mIsCharging = true;
            this.mChargeTime = Mathf.Clamp(this.mChargeTime + Time.deltaTime, 1f, 3f);

            //calculate a force based on how long the cannon has been charging. 
            Vector3 force = maxShotForce * this.mChargeTime * Time.fixedDeltaTime * mCannonShotSpot.forward;

            //calls on the path of the cannon shots to be updated
            GetComponent<TrajectoryLineRenderer>().UpdateTrajectory(mCannonShotSpot.position, force);
        }
        else
        {
            this.mIsCharging = false;

            GetComponent<TrajectoryLineRenderer>().DisableLineRenderer();
            this.mChargeTime = 0f;
        }

    }

    /// <summary>
    /// Fires the cannon.
    /// </summary>
    /// <param name="input">Cannon is fired if input is greater than 0.</param>
    public void Fire(float input)
    {
        // if shoot input is greater than 0.. % the charging state 0.1s and enough ammo in the clip 
        if (input > 0f && mChargeTime > 0.1f && mCanShoot && mAmmoCount > 0)
        {
            // 무기 발사 소리 플레이
            if (mShootSound)
            {
                mSoundSource.PlayOneShot(mShootSound);
            }

            //spawn a smoke from a cannon and the cannon ball when we shoot
            Network.Instantiate(mShotSmokePrefab, mCannonShotSpot.position, mCannonShotSpot.rotation, 0);
            GameObject newCannonBall = Network.Instantiate(mCannonBallPrefab, mCannonShotSpot.position, mCannonShotSpot.rotation, 0) as GameObject;

            //ignore the collision between the player and the cannon ball. not to collid each others..
            Physics.IgnoreCollision(newCannonBall.GetComponent<Collider>(), GetComponentInParent<Collider>());

            //set the owner of the cannon ball
            newCannonBall.GetComponent<CannonBall>().Owner = GameManager.Instance.PlayerName;

            //calculate cannon ball charging time
            newCannonBall.GetComponent<Rigidbody>().AddForce(
                newCannonBall.transform.forward * maxShotForce * this.mChargeTime);

            //reset cannon ball flight time
            this.mChargeTime = 0f;

            //disables cannon load
            this.mCanShoot = false;

            //reduce ammo count
            mAmmoCount--;

            bulletCount.text = "Ammo : " + mAmmoCount.ToString();

            //ask the cannon to shoot again
            StartCoroutine("WeaponTimer", this.mCannonCooldownTime);
        }
        else if (mAmmoCount == 0 && !mIsReloading)
        {
            this.Reload(true);
        }
    }

    public void Reload(bool autoReload)
    {
        this.mIsReloading = true;
        if (autoReload)
        {
            StartCoroutine("ReloadTimer", this.mAutoReloadTime);
        }
        else
        {
            StartCoroutine("ReloadTimer", this.mManualReloadTime);
        }

    }

    /// <summary>
    /// CoRoutine for WeaponReload
    /// </summary>
    /// <returns>The time.</returns>
    /// <param name="seconds">Seconds.</param>
    private IEnumerator WeaponTimer(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        this.mCanShoot = true;
    }

    /// <summary>
    /// CoRoutine for Weapon Ammo Reload
    /// </summary>
    /// <returns>The time.</returns>
    /// <param name="seconds">Seconds.</param>
    private IEnumerator ReloadTimer(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        // ammo reload 효과음 재생
        if (mReloadSound)
        {
            mSoundSource.PlayOneShot(mReloadSound);
        }

        this.mIsReloading = false;
        this.mAmmoCount = this.mMaxAmmoCount;

        bulletCount.text = "Ammo : " + mAmmoCount.ToString();
    }
}
