/*
 * Keeps one input router alive across scenes. Each frame it reads Unity input axes and buttons and
 * passes them either to menu actions on the start level or to the local player's camera, weapon
 * and motor. Player sets itself on GameManager and then calls SetActivePlayer, which caches the
 * components that Update later drives. Until that happens, Update on the game level returns early.
 * SetEnablePlayerMovement turns off movement, aiming and firing input without blocking the menu
 * and scoreboard keys.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    private static InputManager instance;
    private BlimpMotor mPlayerMotor;
    private CameraController mPlayerCamera;
    private Player mPlayer;
    private WeaponController mPlayerWeapon;
    private bool queryPlayerMovement = true;


    public static InputManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<InputManager>();
            }
            return instance;
        }
    }
    /// <summary>
    /// The first instance survives scene loads; any later copy destroys its whole game object, so
    /// Instance keeps pointing at the first one.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }

        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    ///called on Player.cs Awake() - when the player spawns, the singleton
    ///will register with the player singleton so it can send inputs
    ///</summary>
    public void SetActivePlayer()
    {
        // Everything is read through GameManager.Instance.Player, so this must run after
        // Player.Awake has set that property; the camera controller comes from Player, which finds
        // it among its children.
        this.mPlayer = GameManager.Instance.Player;
        this.mPlayerMotor = GameManager.Instance.Player.GetComponent<BlimpMotor>();
        this.mPlayerCamera = GameManager.Instance.Player.CameraController;
        this.mPlayerWeapon = GameManager.Instance.Player.GetComponent<WeaponController>();
    }

    /// <summary>
    ///used for player input
    ///Hadling local player input only
    ///</summary>
    private void Update()
    {
        // Input is chosen by scene name: on the start level only Cancel is handled, calling the UI
        // back action; on the first game level player controls apply; in any other scene nothing
        // is read.
        if (Application.loadedLevelName == ServerManager.Instance.startLevel)
        {
            if (Input.GetButtonDown("Cancel"))
            {
                UIManager.Instance.Back();
            }
        }

        else if (Application.loadedLevelName == ServerManager.Instance.gameLevels[0])
        {
            if (this.mPlayer == null)
            {
                return;
            }
            if (Input.GetButtonDown("Menu"))
            {
                UIManager.Instance.ToggleGameMenu();
            }
            // The scoreboard is shown only while the button is held: pressing opens it and
            // releasing closes it.
            if (Input.GetButtonDown("Scoreboard"))
            {
                UIManager.Instance.ToggleScoreMenu(true);
            }
            else if (Input.GetButtonUp("Scoreboard"))
            {
                UIManager.Instance.ToggleScoreMenu(false);
            }


            // Only a player whose network view is owned here gets input, so a registered player
            // owned by another peer is never driven from this machine.
            if (this.mPlayer.GetComponent<NetworkView>().isMine)
            {
                if (this.queryPlayerMovement)
                {
                    this.mPlayerCamera.HandleRotationMovement(Input.GetAxis("LookHorizontal"), Input.GetAxis("LookVertical"));

                    this.mPlayerCamera.Zoom(Input.GetAxis("Zoom"));
                    // Fire is called before Charge, so on the frame the charge input drops, Fire
                    // still sees the charge time built up so far before Charge resets it to zero.
                    this.mPlayerWeapon.Fire(Input.GetAxis("Fire"));
                    this.mPlayerWeapon.Charge(Input.GetAxis("Charge"));

                    this.mPlayerMotor.Accel(Input.GetAxis("Vertical"));
                    this.mPlayerMotor.Turn(Input.GetAxis("Horizontal"));
                    this.mPlayerMotor.Rise(Input.GetAxis("Up/Down"));
                    this.mPlayerMotor.Boost(Input.GetAxis("Boost"));

                    if (Input.GetButtonDown("Reload"))
                    {
                        this.mPlayerWeapon.Reload(false);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Only the owning peer changes the flag. The local Player calls this with false in Die and
    /// with true in Respawn.
    /// </summary>
    public void SetEnablePlayerMovement(bool enable)
    {
        if (this.mPlayer.GetComponent<NetworkView>().isMine)
        {
            this.queryPlayerMovement = enable;
        }
    }
}
