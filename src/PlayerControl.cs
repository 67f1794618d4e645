/*
 * Drives a sword fighter from keyboard and mouse. Update reads presses to start attacks, sword
 * tilts and dashes, and FixedUpdate animates the swing, moves the body and turns it. The two share
 * state through fields: mouse movement summed in Update and spent in FixedUpdate, and start times
 * that FixedUpdate compares with Time.time to end each timed action. Parrying sets ifParried and
 * parriedTime from outside, which cancels the swing and freezes movement and turning for half a
 * second. The sword rests on a right or left side, and each completed swing flips it.
 */
using UnityEngine;

public class PlayerControl : MonoBehaviour
{
    private Transform playerTransform;
    private Rigidbody playerPhysics;
    private Vector3 lastMousePosition;
    private float pendingMouseX;
    public bool onGround;
    /// <summary>
    /// Each held movement key moves the body by its forward or right vector divided by this per
    /// physics tick, so 5 gives 0.2 units and a dash, dividing it to 1, gives 1 unit.
    /// </summary>
    private float movementSpeedDivision = 5f;
    /// <summary>
    /// Either "right" or "left"; it picks the swing direction, the tilt sign and the resting pose.
    /// </summary>
    private string swordLocation = "right";
    public bool dashing;
    public bool attacking;
    private float dashStartTime;
    private float dashEndTime;
    private float attackStartTime;
    /// <summary>
    /// Degrees added to the sword's local Z each idle physics tick, shrinking toward zero by 0.2
    /// per tick.
    /// </summary>
    private float angularZMomentum;
    /// <summary>
    /// Written by Parrying; parriedTime holds the Time.time of the hit.
    /// </summary>
    public bool ifParried;
    public float parriedTime;
    
    [SerializeField]
    private GameObject playerSword;
    
    [SerializeField]
    private GameObject playerTrail;
    
    [SerializeField]
    private GameObject swordTrail;
    
    [SerializeField]
    private bool isOpponent;

    private void Start() {
        playerTransform = gameObject.GetComponent<Transform>();
        playerPhysics = gameObject.GetComponent<Rigidbody>();
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    private void Update() {
        // Mouse movement is summed each frame and spent or dropped by the next physics tick.
        pendingMouseX += Input.GetAxis("Mouse X");

        if (Input.GetKeyDown(KeyCode.Mouse0) && attacking == false)
        {
            attacking = true;
            attackStartTime = Time.time;
            // Start pose of the swing; FixedUpdate overwrites the position from its next tick,
            // with Z back at 0.
            playerSword.transform.localPosition = new Vector3(1.0f, 0.0f, 0.75f);
            if (swordLocation == "right") {
                playerSword.transform.localRotation = Quaternion.Euler(270, 180, 90);
            }
            else if (swordLocation == "left") {
                playerSword.transform.localRotation = Quaternion.Euler(270, 180, 270);
            }
            swordTrail.SetActive(true);
        }

        // A new tilt starts only once the last has fully decayed, and W is checked first, so S is
        // ignored on a frame where W was also pressed.
        if (Input.GetKeyDown(KeyCode.W)) {
            if (angularZMomentum == 0) {
                if (swordLocation == "left") {
                    angularZMomentum = -3.0f;
                }
                else if (swordLocation == "right") {
                    angularZMomentum = 3f;
                }
            }
        }
        else if (Input.GetKeyDown(KeyCode.S) && angularZMomentum == 0) {
            if (swordLocation == "left") {
                angularZMomentum = 3.0f;
            }
            else if (swordLocation == "right") {
                angularZMomentum = -3f;
            }
        }

        // Releasing a key gives the opposite sign to pressing it, so the release turns the sword
        // back by about the angle the press added.
        if (Input.GetKeyUp(KeyCode.W)) {
            if (angularZMomentum == 0) {
                if (swordLocation == "left") {
                    angularZMomentum = 3.0f;
                }
                else if (swordLocation == "right") {
                    angularZMomentum = -3f;
                }
            }
        }
        else if (Input.GetKeyUp(KeyCode.S) && angularZMomentum == 0) {
            if (swordLocation == "left") {
                angularZMomentum = -3.0f;
            }
            else if (swordLocation == "right") {
                angularZMomentum = 3f;
            }
        }

        if (isOpponent == false) {
            // Needs ground contact, no dash running and at least 1 s since the last one ended;
            // dashEndTime starts at 0, so the first dash is possible from Time.time 1.
            if (Input.GetKeyDown(KeyCode.Space) && onGround && !dashing && (Time.time - dashEndTime) >= 1f) {
                movementSpeedDivision /= 5;
                dashing = true;
                dashStartTime = Time.time;
                playerTrail.SetActive(true);
            }
            // After 0.25 s the dash ends and the divisor goes back from 1 to 5.
            if (dashing && Time.time - dashStartTime >= .25f) {
                dashing = false;
                playerTrail.SetActive(false);
                movementSpeedDivision *= 5;
                dashEndTime = Time.time;
            }
        }
    }

    private void FixedUpdate() {
        print(Time.time);
        print(parriedTime);
        // While parried, any swing is cancelled every tick and the ground check, movement, tilt
        // and turning below are skipped.
        if (ifParried == true) {
            attacking = false;
            swordTrail.SetActive(false);
            // After 0.5 s the sword returns to its current side's resting pose; the side is not
            // flipped because the swing never finished.
            if ((Time.time - parriedTime) > .5f) {
                ifParried = false;
                if (swordLocation == "left") {
                    playerSword.transform.localPosition = new Vector3(-1.0f, 0.0f, 0.0f);
                    playerSword.transform.localRotation = Quaternion.Euler(270f, 180f, 270f);
                }
                else if (swordLocation == "right") {
                    playerSword.transform.localPosition = new Vector3(1.0f, 0.0f, 0.0f);
                    playerSword.transform.localRotation = Quaternion.Euler(270f, 180f, 90f);
                }
            }
        } else {
            // Casts 1 unit downward from 0.55 below the centre; this method only ever sets
            // onGround to true.
            if (Physics.Raycast(new Vector3(transform.position.x, transform.position.y - .55f, transform.position.z), -transform.up, 1f)) {
                onGround = true;
            }

            // The swing runs over 0.15 s from attackStartTime: from the right, at 0.075 s X is 1 +
            // 0.5 × -2 = 0 and Z is 90 - 90 = 0, reaching X -1 and Z -90 at the end, where the
            // side flips to left.
            if (attacking == true) {
                if (swordLocation == "left") {
                    playerSword.transform.localPosition = new Vector3(-1.0f + ((Time.time - attackStartTime) / .15f * 2), 0.0f, 0.0f);
                    playerSword.transform.localRotation = Quaternion.Euler(270f, 180f, 270f + ((Time.time - attackStartTime) / .15f * 180));
                    if (Time.time - attackStartTime >= .15) {
                        swordLocation = "right";
                        attacking = false;
                        swordTrail.SetActive(false);
                    }
                }
                else if (swordLocation == "right") {
                    playerSword.transform.localPosition = new Vector3(1.0f + ((Time.time - attackStartTime) / .15f * -2), 0.0f, 0.0f);
                    playerSword.transform.localRotation = Quaternion.Euler(270f, 180f, 90f + ((Time.time - attackStartTime) / .15f * -180));
                    if (Time.time - attackStartTime >= .15) {
                        swordLocation = "left";
                        attacking = false;
                        swordTrail.SetActive(false);
                    }
                }
            }

            // Keys are polled every physics tick and added straight to the transform, so W plus D
            // moves along both vectors, about 0.28 units at divisor 5.
            if (Input.GetKey(KeyCode.W)) {
                playerTransform.position = new Vector3(playerTransform.position.x + (playerTransform.forward.x / movementSpeedDivision), playerTransform.position.y + (playerTransform.forward.y / movementSpeedDivision), playerTransform.position.z + (playerTransform.forward.z / movementSpeedDivision));
            }
            
            if (Input.GetKey(KeyCode.S)) {
                playerTransform.position = new Vector3(playerTransform.position.x - (playerTransform.forward.x / movementSpeedDivision), playerTransform.position.y - (playerTransform.forward.y / movementSpeedDivision), playerTransform.position.z - (playerTransform.forward.z / movementSpeedDivision));
            }
            
            if (Input.GetKey(KeyCode.A)) {
                playerTransform.position = new Vector3(playerTransform.position.x - (playerTransform.right.x / movementSpeedDivision), playerTransform.position.y - (playerTransform.right.y / movementSpeedDivision), playerTransform.position.z - (playerTransform.right.z / movementSpeedDivision));
            }
            
            if (Input.GetKey(KeyCode.D)) {
                playerTransform.position = new Vector3(playerTransform.position.x + (playerTransform.right.x / movementSpeedDivision), playerTransform.position.y + (playerTransform.right.y / movementSpeedDivision), playerTransform.position.z + (playerTransform.right.z / movementSpeedDivision));
            }

            // Tilt is held during attacks and dashes, keeping its momentum. From 3 it adds 3, 2.8
            // … 0.2 over 15 ticks, about 24 degrees; the clamps keep it from crossing zero.
            if (attacking == false && dashing == false) {
                playerSword.transform.localRotation = Quaternion.Euler(playerSword.transform.localRotation.eulerAngles.x, playerSword.transform.localRotation.eulerAngles.y, playerSword.transform.localRotation.eulerAngles.z + angularZMomentum);
                if (angularZMomentum > 0) {
                    angularZMomentum -= .2f;
                    if (angularZMomentum < 0) {
                        angularZMomentum = 0;
                    }
                }
                if (angularZMomentum < 0) {
                    angularZMomentum += .2f;
                    if (angularZMomentum > 0) {
                        angularZMomentum = 0;
                    }
                }
            }
            
            if (dashing == false) {
                float mouseXMovement = pendingMouseX;
                float mouseYMovement = Input.GetAxis("Mouse Y");
                // Each unit of summed Mouse X turns the body 20 degrees about its up axis.
                transform.rotation *= Quaternion.Euler(0, mouseXMovement * 20, 0);
                lastMousePosition = Input.mousePosition;
            }
        }
        // Cleared every tick, even while dashing or parried, so mouse movement from those times is
        // dropped and a second tick in one frame gets none.
        pendingMouseX = 0;
    }
}
