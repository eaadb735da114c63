/*
 * Tracks a networked blimp's health, life state and visibility, and uses RPCs to keep every peer's
 * copy in step. On the owning peer, Awake registers the player with GameManager and InputManager,
 * takes over the main camera and sends its name to others for the name tag. Damage and healing are
 * applied only on the owning peer, which then broadcasts the health label. At zero health the
 * owner reports the kill and the death and sends Die to all peers. Die starts DeathTimer, which
 * leads to Respawn either automatically or by showing the respawn button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public Transform mCameraSlot;
    public int mStartingHealth = 100;
    public int mCurrentHealth;

    public Text mNameText;
    public Slider mHealthLabel;

    private GameObject mMainCamera;
    private CameraController mCameraController;
    private Slider mHealthSlider;
    private NetworkView mNetworkView;   //only used for this player's network view
    /// <summary>
    /// Die clears this on every peer and Respawn sets it again; while it is false, TakeDamage and
    /// AddHealth ignore calls.
    /// </summary>
    private bool mIsAlive = true;
    private Vector3 mRespawnPosition;

    //public properties
    public bool IsAlive { get { return this.mIsAlive; } }
    public GameObject MainCamera { get { return this.mMainCamera; } }
    public CameraController CameraController { get { return this.mCameraController; } }

    /// <summary>
    ///Called when object instantiated over network, RPC call (All)
    ///<summary>
    private void Awake()
    {
        this.mNetworkView = GetComponent<NetworkView>();

        // Camera, input registration and the health HUD are set up only on the owning peer; on
        // other peers mCameraController and mHealthSlider stay unset.
        if(this.mNetworkView.isMine)
        {
            // This must be set before SetActivePlayer, which reads this player's components
            // through GameManager.
            GameManager.Instance.Player = this;

            this.mMainCamera = GameObject.FindGameObjectWithTag("MainCamera");

            this.mCameraController = GetComponentInChildren<CameraController>();
            InputManager.Instance.SetActivePlayer();

            if(this.mMainCamera != null)
            {
                //parent the camera to camera controller and move to proper position
                this.mMainCamera.transform.SetParent(this.mCameraSlot);
                // The camera is first reset to the slot's origin, then pulled back 90 units along
                // the slot's local -Z, so it sits behind the slot looking along its forward axis.
                this.mMainCamera.transform.localPosition = Vector3.zero;
                this.mMainCamera.transform.localRotation = Quaternion.identity;
                this.mMainCamera.transform.localScale = Vector3.one;
                this.mMainCamera.transform.localPosition = new Vector3(0f, 0f, -90f);

                this.mCameraController.SetCamera();
            }
            else
            {
                Debug.LogWarning("Error: main camera not found");
            }

            //health bar
            this.mHealthSlider = GameObject.Find("HealthSlider").GetComponent<Slider>();
            this.mCurrentHealth = this.mStartingHealth;

            // Other peers get the local name for their floating name tag; the owner's own tag is
            // hidden in Start.
            this.mNetworkView.RPC("SetNameTag", RPCMode.Others, GameManager.Instance.PlayerName);
        }
    }

    /// <summary>
    /// Called before the first frame upate
    /// </summary>
    private void Start()
    {
        if (this.mNetworkView.isMine)
        {
            // Deactivates the name text's parent on the owning peer, so the local player's own tag
            // is not displayed.
            this.mNameText.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Countdown before respawning when dying
    /// </summary>
    private IEnumerator DeathTimer()
    {
        // This runs on every peer because Die is sent to all, but only the owner acts after the
        // wait. With autoRespawn on, it sends Respawn to everyone; otherwise it shows the respawn
        // button and unlocks the cursor so the button can be clicked.
        yield return new WaitForSeconds(GameManager.Instance.deathTime);

        if(GameManager.Instance.autoRespawn && this.mNetworkView.isMine)
        {
            this.mNetworkView.RPC("Respawn", RPCMode.All);
        }
        else
        {
            if(this.mNetworkView.isMine)
            {
                UIManager.Instance.SetRespawnButton(true);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
    }

    /// <summary>
    /// RPC - called (All)
    /// </summary>
    [RPC]
    public void Respawn()
    {
        // Each peer that runs this RPC takes the spawn point from SpawnManager and applies it
        // after the owner-only UI and health reset.
        mRespawnPosition = SpawnManager.Instance.Spawn();
        this.mIsAlive = true;

        if (this.mNetworkView.isMine)
        {
            UIManager.Instance.SetRespawnButton(false);

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            //¸±ÀÌ ²¨Á®Àß °ì¾î...init
            this.mCurrentHealth = this.mStartingHealth;
            // Health goes back to mStartingHealth and is broadcast, so every peer's label shows it
            // again.
            this.mHealthSlider.value = this.mCurrentHealth;
            this.mNetworkView.RPC("SetHealthLabel", RPCMode.All, this.mCurrentHealth);
            InputManager.Instance.SetEnablePlayerMovement(true);
        }

        transform.position = mRespawnPosition;
        transform.rotation = Quaternion.identity;

        //it should be init motor state. cur not working cause it's not re spawning
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        // Clearing both velocities keeps motion from before death from carrying over to the new
        // spawn point.
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        //visual setting
        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();

        // This reverses Die step by step: particles play again, meshes reappear and the collider
        // is turned back on.
        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].Play();
        }

        MeshRenderer[] meshrdrs = GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < meshrdrs.Length; ++i)
        {
            meshrdrs[i].enabled = true;
        }

        GetComponent<Collider>().enabled = true;
    }

    [RPC]
    public void TakeDamage(int amount, string attackerName)
    {
        // Only the owner applies damage, so health is tracked on one peer; hits are ignored while
        // dead, until Respawn.
        if (!this.mNetworkView.isMine || !this.mIsAlive)
        {
            return;
        }
        // Health is not clamped here: 30 health hit for 50 becomes -20, which still enters the
        // death branch.
        this.mCurrentHealth -= amount;
        this.mHealthSlider.value = this.mCurrentHealth;
        this.mNetworkView.RPC("SetHealthLabel", RPCMode.All, mCurrentHealth);

        if (this.mCurrentHealth <= 0)
        {
            // AddKill goes to other peers only when the attacker name matches a PlayerList entry.
            // Each receiving GameManager compares the first argument with its own name, so only
            // the attacker's peer credits the kill. An empty attacker name skips the kill but
            // still records the death.
            if (attackerName != string.Empty)
            {
                foreach (PlayerInfo player in GameManager.Instance.PlayerList)
                {
                    if (player.name == attackerName)
                    {
                        GameManager.Instance.GetComponent<NetworkView>().RPC(
                            "AddKill", RPCMode.Others, attackerName, GameManager.Instance.PlayerName);
                        break;
                    }
                }
            }
            // The local death is counted and broadcast through the scoreboard, then Die hides this
            // player on all peers.
            GameManager.Instance.AddDeath(attackerName);
            this.mNetworkView.RPC("Die", RPCMode.All);
        }
    }

    [RPC]
    public void AddHealth(int amount)
    {
        if (!this.mNetworkView.isMine || !this.mIsAlive)
        {
            return;
        }

        this.mCurrentHealth += amount;
        // Healing is capped at the starting health: 80 + 50 = 130 clamps to 100.
        this.mCurrentHealth = Mathf.Clamp(this.mCurrentHealth, 0, this.mStartingHealth); //tell slider max vale out
        this.mHealthSlider.value = this.mCurrentHealth;
        this.mNetworkView.RPC("SetHealthLabel", RPCMode.All, this.mCurrentHealth);
    }

    [RPC]
    public void Die()
    {
        this.mIsAlive = false;

        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();

        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].Stop();
        }

        MeshRenderer[] meshrdrs = GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < meshrdrs.Length; ++i)
        {
            meshrdrs[i].enabled = false;
        }

        GetComponent<Collider>().enabled = false;

        // Die runs on every peer, but only the owner's input is frozen; each peer starts its own
        // DeathTimer.
        if (GetComponent<NetworkView>().isMine)
        {
            InputManager.Instance.SetEnablePlayerMovement(false);
        }

        StartCoroutine("DeathTimer");
    }

    [RPC]
    private void SetHealthLabel(int health)
    {
        // mHealthLabel is the assigned slider that every peer updates through this RPC. It is
        // separate from mHealthSlider, the owner's HUD slider found by name in Awake.
        this.mHealthLabel.value = health;
    }

    /// <summary>
    /// RPC - called (Other)
    /// </summary>
    [RPC]
    private void SetNameTag(string name)
    {
        this.mNameText.text = name;
    }
}
