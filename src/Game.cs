using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/**
 * The main game functionality, handles things like the user interface and player choices.
 */
public class Game : MonoBehaviour
{
    // Game states,used to put the game into different states.
    private const int STATE_LOADING = 999;
    private const int STATE_AIMING = 0;
    private const int STATE_FIRING = 1;
    private const int STATE_FOLLOWING = 2;

    // Singelton instance
    public static Game game;

    // Important bits and pieces linked via inspector (hooked up in prefab usually)
    public Transform golfBall;
    public Transform hole;
    public Transform shotDirection;
    public Transform menuButtons;
    public Transform powerBarArrow;
    public Transform powerBar;
    public Transform golfClub;
    public Transform wind;
    public GameObject backButton;
    public GameObject endMenu;
    public GameObject scoreBeam;
    public GameObject menu;
    public Text backButtonText;
    public Text tipText;
    public Text scoreText;
    public AudioSource ballHitSfx;
    public AudioSource windSfx;
    public Scrollbar shadowQuality;
    public Scrollbar aaQuality;
    public Scrollbar mouseSensitivity;
    public Scrollbar fieldOfView;

    // Misc private vars to prevent constant lookup
    private Rigidbody gBody;
    private RenreVan.VRClient client;
    private Transform ctransform;
    private Transform mtransform;
    private float shootTime;
    private bool menuButtonsOpen;
    private int shotCount;
    private int preMenuState;
    private int shadowQualityValue;
    private int aaQualityValue;
    private int fieldOfViewValue;
    private float mouseSensitivityValue;
    private string oldTipText;
    [HideInInspector]
    /**
     * Tracks state changes, it is public so the rotate arrows can change some slightly different things when changed.
     */
    public int state = STATE_LOADING;

    /**
     * Sets up a few things on the singelton manager class plus a couple variables,
     * a coroutine is started here as well for the slow one-second refresh cycle
     */
    void Awake()
    {
        // Set in Awake so CourseGeneration and Hole can reach it before any Start runs.
        game = this; // Save the class for other classes to use
        mtransform = transform; // Get the court parent transform for later reference
        ctransform = Camera.main.transform; // Camera for position later
        gBody = golfBall.GetComponent<Rigidbody>(); // Same with golf balls rigid body
        StartCoroutine(secondTimer());
    }

    /// <summary>
    /// Static so it survives scene reloads between holes; it hides the tip text after the first
    /// completed hole.
    /// </summary>
    private static bool isFirstHole = true;
    /// <summary>
    /// One-time game set-up, first game, graphical settings and controls.
    /// </summary>
    void Start()
    {
        client = RenreVan.VRClient.Client;
        if (!isFirstHole)
        {
            tipText.gameObject.SetActive(false);
        }
        if (PlayerPrefs.HasKey("sq") || PlayerPrefs.HasKey("aa") || PlayerPrefs.HasKey("ms") || PlayerPrefs.HasKey("fv"))
        {
            // Each setting is saved on its own change; one never saved takes its default, as below.
            shadowQualityValue = PlayerPrefs.GetInt("sq", 1);
            QualitySettings.SetQualityLevel(shadowQualityValue);
            aaQualityValue = PlayerPrefs.GetInt("aa");
            // Stored index maps to MSAA samples: 0 off, 1 is 2x, 2 is 4x, 3 is 8x.
            QualitySettings.antiAliasing = (aaQualityValue == 0 ? 0 : (int)Mathf.Pow(2, aaQualityValue));
            mouseSensitivityValue = PlayerPrefs.GetFloat("ms", 3f);
            client.MouseSensitivity = mouseSensitivityValue;
            fieldOfViewValue = PlayerPrefs.GetInt("fv", 9);
            // Index 0 to 9 maps to 60 to 90 degrees; 9 gives 60 + 30 = 90.
            Camera.main.fieldOfView = 60f + (fieldOfViewValue / 9f * 30f);
        }
        else
        {
            // Defaults must match the scrollbar mapping in OpenMenu; fieldOfViewValue 9 is the
            // widest view but the camera is left unchanged here.
            shadowQualityValue = 1;
            aaQualityValue = 0;
            mouseSensitivityValue = 3f;
            fieldOfViewValue = 9;
        }
    }

    /**
     * Called every frame, checks for button presses, resizing the "pizza piece", and power bar animation
     */
    void Update()
    {
        if (state == STATE_AIMING)
        {
            // Point the shot direction where the camera is facing
            Vector3 newAngles = ctransform.localEulerAngles;
            newAngles.x = 90f;
            newAngles.z = 0f;
            shotDirection.localRotation = Quaternion.Euler(newAngles);

            // Shooting the ball / shoot buttons
            if (client.touching && client.touchingChanged && client.ViewedObject == null)
            {
                Vector3 pos = ctransform.position;
                // Show and position ball
                if (!golfBall.gameObject.activeSelf)
                {
                    // The ball only appears at the first shot; later shots reuse the ball where it
                    // stopped.
                    golfBall.localPosition = pos + new Vector3(0.5f, -1.9f, 0.3f);
                    golfBall.gameObject.SetActive(true);
                }
                // Show the power bar and club
                powerBar.gameObject.SetActive(true);
                golfClub.position = golfBall.localPosition + new Vector3(0f, 1.5f, 0f) - shotDirection.up * 0.2f;
                golfClub.gameObject.SetActive(true);
                // Switch buttons & tip text for back play
                oldTipText = tipText.text;
                tipText.text = "Click to shoot.";
                backButton.SetActive(true);

                state = STATE_FIRING;
            }
        }
        else if(state == STATE_FIRING)
        {
            // Do power bar animation
            shootTime = Time.timeSinceLevelLoad;
            // Power is a triangle wave with a one-second period: 0 to 1 over the first half, back
            // to 0 over the second. Example: t mod 1 = 0.75 gives 0.5.
            float shootForce = shootTime % 1f;
            if (shootForce > 0.5f)
            {
                shootForce = 1f - ((shootForce - 0.5f) * 2);
            }
            else
            {
                shootForce *= 2;
            }
            powerBarArrow.localPosition = new Vector3(0f, (shootForce - 0.5f) * 100f, 0f);
            golfClub.localRotation = Quaternion.Euler(0f, shotDirection.localEulerAngles.y + 90f, -10f + shootForce * 120f);

            // Shoot the ball/shoot buttons
            if (client.touching && client.touchingChanged && client.ViewedObject == null)
            {
                // Hit the golf ball with some force, then disable things since the ball takes over from here.
                ballHitSfx.volume = 0.001f + Mathf.Pow(shootForce, 4f) * 3f;
                ballHitSfx.pitch = Random.Range(0.8f, 1.2f);
                ballHitSfx.Play();
                menuButtonsOpen = false;
                backButton.SetActive(false);
                menuButtons.gameObject.SetActive(false);
                shotDirection.gameObject.SetActive(false);
                powerBar.gameObject.SetActive(false);
                golfClub.gameObject.SetActive(false);

                state = STATE_FOLLOWING;
                shotCount++;
                gBody.constraints = RigidbodyConstraints.None;

                // Up direction snap to horizon so you can control how far the ball goes :D
                Vector3 force = shotDirection.up;
                // Fixed upward component gives every shot the same launch angle, so distance
                // depends only on power.
                force.y = 0.6f;
                // Minimum force 10 even at zero power so the ball always moves; full power gives
                // 810.
                force *= Mathf.Pow(shootForce, 1.3f) * 800f + 10f;
                gBody.AddForce(force);
            }
        }
        else if(state == STATE_FOLLOWING)
        {
            // Lerp/track the ball as it moves.
            float magnitude = gBody.velocity.magnitude; // predict amount to transition bases on the speed the ball is moving
            Vector3 mapBase = mtransform.localPosition;
            Vector3 ballPos = golfBall.localPosition;
            float timeShot = Time.timeSinceLevelLoad - shootTime; // determine whether or not we should transition by the ball velocity or the time it has been hitted (after 5 seconds)
            // Camera rig moves toward the ball faster when the ball is fast; it settles as the
            // ball slows.
            mtransform.localPosition = mapBase + (ballPos - mapBase) * Time.deltaTime * 0.1f * magnitude;

            if (timeShot > 5f)
            {
                // After five seconds drag grows one unit per second, forcing the ball to stop so
                // the turn always ends.
                gBody.drag = timeShot - 5f;
                if (magnitude < 0.25f)
                {
                    gBody.constraints = RigidbodyConstraints.FreezeAll;
                    gBody.velocity = Vector3.zero;
                    gBody.angularVelocity = Vector3.zero;
                    gBody.drag = 0f;
                    mapBase = hole.localPosition;
                    Vector3 fwd = (mapBase - ballPos).normalized;
                    // Rotating the hole direction 270 degrees places the player one unit to the
                    // side of the ball, facing the hole.
                    ballPos += Quaternion.Euler(new Vector3(0f, 270f, 0f)) * fwd; // reposition the shot direction so it lines up to the hole and vice verca :]
                    mtransform.localPosition = ballPos;
                    shotDirection.localPosition = golfBall.localPosition;
                    shotDirection.gameObject.SetActive(true);
                    tipText.text = oldTipText;
                    fwd.y = 0f;
                    menuButtons.localRotation = Quaternion.LookRotation(fwd);
                    menuButtons.gameObject.SetActive(true);
                    menuButtonsOpen = true;
                    state = STATE_AIMING;
                }
            }
        }
    }

    /**
     * A slow cycle/refresh method for the game to keep the menu near the player and play random wind sounds.
     */
    IEnumerator secondTimer()
    {
        // Runs for the object's lifetime; stopping happens only when the object is destroyed with
        // the scene.
        while (true) // iterate forever until game life ends
        {
            if (menuButtonsOpen)
            {
                menuButtons.position = ctransform.position;
            }
            // Wind sound
            if(Random.value > 0.85f)
            {
                // Roughly a 15% chance per second of a gust from a random nearby spot.
                wind.localPosition = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
                windSfx.pitch = Random.Range(0.2f, 2.5f);
                windSfx.volume = 0.1f + Mathf.Pow(Random.value, 3f) * 1f;
                windSfx.Play();
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /**
     * Called when the course has been completely loaded; intialized wait game state.
     */
    public void CourseLoaded()
    {
        // Re-position the shooting piece
        shotDirection.localPosition = ctransform.position + new Vector3(0.5f, -1.9f, 0.3f);
        shotDirection.gameObject.SetActive(true);
        // Put the menu over where the player is / it's default position
        menuButtons.gameObject.SetActive(true);
        menuButtonsOpen = true;
        // The game can finally start
        state = STATE_AIMING;
    }

    /**
     * Back button, cancels the shot and returns to aiming.
     */
    public void OnClickBack()
    {
        if (state == STATE_LOADING)
        {
            return;
        }
        backButton.SetActive(false);
        shotDirection.gameObject.SetActive(true);
        // Before the first shot the ball is hidden again, so the next press re-places it by the
        // camera.
        if (shotCount == 0)
        {
            golfBall.gameObject.SetActive(false);
        }
        golfClub.gameObject.SetActive(false);
        powerBar.gameObject.SetActive(false);
        tipText.text = oldTipText;
        state = STATE_AIMING;
    }

    /// <summary>
    /// Called when the ball is flying in the hole, does an animation while spawning a particle effect.
    /// </summary>
    /// <returns>The hole animation.</returns>
    IEnumerator ballInHoleAnimation()
    {
        // Uses the ball hit sound effect with some changes
        if (ballHitSfx.isPlaying)
        {
            ballHitSfx.Stop(); // stop the previous hit sound
        }
        ballHitSfx.volume = Random.Range(0.3f, 0.6f);
        ballHitSfx.pitch = Random.Range(0.2f, 0.5f);
        ballHitSfx.Play();
        // Compute a target position
        Vector3 tpos = hole.localPosition;
        tpos.y += 0.05f;
        float spin = gBody.angularVelocity.magnitude;
        gBody.constraints = RigidbodyConstraints.FreezeAll; // make sure the ball isn't moving
        Vector3 fwd = tpos - golfBall.localPosition; // how far away from the hole we are (so the ball can track it while spinning)
        fwd.Normalize();
        // Slow spin shortens the sideways offset so the ball falls almost straight in.
        if (spin < 1f) // more spin, more wait until the ball moves in some random direction
        {
            fwd *= spin;
        }
        // Moves the ball in a circle, powered by some physics
        int fiter = Random.Range(10, 60);
        for (int i = 0; i < fiter; i++)
        {
            Vector3 gbp = golfBall.localPosition; // just so we don't have to decode this thing later
            Vector3 diff = (tpos - gbp);
            // Lowering the target by the distance pulls the ball down as it nears, so it sinks
            // into the cup.
            diff.y -= diff.magnitude;
            gbp += diff * 0.2f;
            golfBall.localPosition = gbp + (diff + Quaternion.Euler(0f, Time.timeSinceLevelLoad * spin, 0f) * fwd) * 0.05f;
            yield return new WaitForSeconds(0.03f);
        }
        // Delete the ball (not true but it looks cool) :D :D :D
        golfBall.gameObject.SetActive(false);
        // Mark the hole done and show the score beam (visual particle effect)
        scoreBeam.SetActive(true);
        // Write score and game text mesh & save score to player preferences.
        string scoreTextStr = "You scored ";
        if (shotCount == 1)
        {
            scoreTextStr += "HOLE IN ONE!";
        }
        else if (shotCount == 2)
        {
            scoreTextStr += "Eagle!";
        }
        else if (shotCount == 3)
        {
            scoreTextStr += "Birdie!";
        }
        else if (shotCount == 4)
        {
            scoreTextStr += "Par.";
        }
        else
        {
            // shotCount 4 or more falls here; 4 is caught above, so this shows 1 or more over par.
            scoreTextStr += (shotCount - 4) + " over par.";
        }
        ulong holesPlayed = 0UL;
        ulong totalScore = 0UL;
        if (PlayerPrefs.HasKey("c"))
        {
            // Saved as "holes:total"; a malformed value throws in ulong.Parse and the rest of the
            // animation does not run.
            string[] data = PlayerPrefs.GetString("c").Split(':');
            holesPlayed = ulong.Parse(data[0]);
            totalScore = ulong.Parse(data[1]);
        }
        // Update/save the high score
        holesPlayed++;
        totalScore += (ulong)shotCount;
        PlayerPrefs.SetString("c", holesPlayed + ":" + totalScore);
        PlayerPrefs.Save();

        scoreTextStr += System.Environment.NewLine + "Holes Played: " + holesPlayed + System.Environment.NewLine + "Average Score: ";
        // Integer division truncates the average; e.g. 9 shots over 2 holes shows 4, Par.
        totalScore /= holesPlayed;
        if (totalScore == 1UL)
        {
            scoreTextStr += "HOLE IN ONE!";
        }
        else if (totalScore == 2UL)
        {
            scoreTextStr += "Eagle!";
        }
        else if (totalScore == 3UL)
        {
            scoreTextStr += "Birdie!";
        }
        else if (totalScore == 4UL)
        {
            scoreTextStr += "Par.";
        }
        else
        {
            // An average below 1 is impossible since each hole takes at least one shot, so this
            // never underflows.
            scoreTextStr += (totalScore - 4UL) + " over par.";
        }
        scoreText.text = scoreTextStr;
        isFirstHole = false;
        endMenu.SetActive(true);
    }

    /// <summary>
    /// Called when the player gets the ball in the hole.
    /// </summary>
    public void ScoreHole()
    {
        // Loading state stops a later trigger or input from changing the turn during the
        // animation.
        state = STATE_LOADING;
        // Move the menu over the player so they can go to the next hole
        menuButtonsOpen = true;
        menuButtons.gameObject.SetActive(true);
        // Disable first game tip because there is no longer something to aim at
        tipText.gameObject.SetActive(false);
        StartCoroutine(ballInHoleAnimation());
    }

    /// <summary>
    /// Called when the user hits next hole.
    /// </summary>
    public void NextCourse()
    {
        // Do a transition because it looks kind of nice compared to a nothing load
        client.LerpOverlayColorAndLoadScene(Color.clear, Color.black, 1f, 1);
    }

    /// <summary>
    /// Called when the settings menu should be opened.
    /// </summary>
    public void OpenMenu()
    {
        if(state == STATE_LOADING)
        {
            return;
        }
        // Stored integers are converted back to scrollbar fractions; numberOfSteps must be above 1
        // or this divides by zero.
        shadowQuality.value = (float)shadowQualityValue / (shadowQuality.numberOfSteps - 1);
        aaQuality.value = (float)aaQualityValue / (aaQuality.numberOfSteps - 1);
        // Inverse of OnMouseSensitivityChange: sensitivity 1 to 11 maps to 0 to 1.
        mouseSensitivity.value = (mouseSensitivityValue - 1f) * 0.1f;
        fieldOfView.value = (float)fieldOfViewValue / (fieldOfView.numberOfSteps - 1);
        // Saved so CloseMenu returns to aiming, firing or following as before.
        preMenuState = state;
        state = STATE_LOADING;
        tipText.gameObject.SetActive(false);
        menu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called when the settings menu closes.
    /// </summary>
    public void CloseMenu()
    {
        menu.gameObject.SetActive(false);
        if (isFirstHole)
        {
            tipText.gameObject.SetActive(true);
        }
        state = preMenuState;
    }

    /// <summary>
    /// Called when the shadow quality scroll is released.
    /// </summary>
    public void OnShadowQualityChange()
    {
        int shadowQualityValue = (int)(shadowQuality.value * (shadowQuality.numberOfSteps - 1));
        this.shadowQualityValue = shadowQualityValue;
        // Save and update
        PlayerPrefs.SetInt("sq", shadowQualityValue);
        QualitySettings.SetQualityLevel(shadowQualityValue);
        // Update AA from the new level (otherwise it will be lost if you have AA set)
        QualitySettings.antiAliasing = (aaQualityValue == 0 ? 0 : (int)Mathf.Pow(2, aaQualityValue));
    }

    /// <summary>
    /// Called when the anti aliasing settings are released.
    /// </summary>
    public void OnAntiAliasingChange()
    {
        int aaQualityValue = (int)(aaQuality.value * (aaQuality.numberOfSteps - 1));
        this.aaQualityValue = aaQualityValue;
        // Save and update
        PlayerPrefs.SetInt("aa", aaQualityValue);
        QualitySettings.antiAliasing = (aaQualityValue == 0 ? 0 : (int)Mathf.Pow(2, aaQualityValue));
    }

    /// <summary>
    /// Called then the mouse sensitivity is updated.
    /// </summary>
    public void OnMouseSensitivityChange()
    {
        // Scrollbar 0 to 1 maps to sensitivity 1 to 11.
        float mouseSensitivityValue = 1f + mouseSensitivity.value * 10f;
        this.mouseSensitivityValue = mouseSensitivityValue;
        // Save and update
        PlayerPrefs.SetFloat("ms", mouseSensitivityValue);
        client.MouseSensitivity = mouseSensitivityValue;
    }

    /// <summary>
    /// Called when the field of view is resized.
    /// </summary>
    public void OnFieldOfViewChange()
    {
        int fieldOfViewValue = (int)(fieldOfView.value * (fieldOfView.numberOfSteps - 1));
        this.fieldOfViewValue = fieldOfViewValue;
        // Save and update
        PlayerPrefs.SetInt("fv", fieldOfViewValue);
        Camera.main.fieldOfView = 60f + fieldOfViewValue / 9f * 30f;
    }

    /// <summary>
    /// Credit button, opens website.
    /// </summary>
    public void OpenCredits()
    {
        Application.OpenURL("https://quarilio.example/");
    }

    /// <summary>
    /// Opens the forum thread.
    /// </summary>
    public void OpenForum()
    {
        Application.OpenURL("https://quarilio.example/forum/index.php?board=4.0");
    }
}
