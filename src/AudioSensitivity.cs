/*
 * Draws a fifteen-lamp level meter and a sensitivity knob, both scaled to the screen aspect.
 * Display lights lamps up to the current peak, yellow below the knob position and red at or above
 * it. Update then switches the top lamp off one at a time while it is above the latest peak.
 * CheckLamps recolours lit lamps when the threshold changes. Awake builds the objects, and
 * Initialize must then supply State and the AudioManager.
 */
using UnityEngine;

public class AudioSensitivity : MonoBehaviour
{
    public GameObject sensitivityLampPrefab;
    public GameObject knobPrefab;

    private AudioManager audioManager;
    private Lamp[] sensitivityLamps;
    private Transform sensitivityBackground;
    private RasteredLever knob;
    private Vector3 sensitivityLampStartPos;
    private State state;
    private int maxLamp;
    private int highestLampDisplayed;
    private float highestLampTimestamp;

    public static int NUMBER_OF_SENSITIVITY_LAMPS = 15;
    private static float RASTER_STEPS = 16f;
    /// <summary>
    /// Each lamp covers one fifteenth of the 0 to 1 amplitude range.
    /// </summary>
    private static float LAMP_RESOLUTION = 1 / (float)NUMBER_OF_SENSITIVITY_LAMPS;
    private static float LAMP_FADE_OUT = 0.15f;
    private static int DEFAULT_SENSITIVITY = 1;
    private static float BASE_SCREEN_RATIO = 0.6f;

    void Awake()
    {
        // scale.y reduces to BASE_SCREEN_RATIO * 0.8 = 0.48 for any aspect, while scale.x grows
        // with it.
        Vector3 scale = new Vector3(Camera.main.aspect * 0.8f, Camera.main.aspect * (BASE_SCREEN_RATIO / Camera.main.aspect) * 0.8f, 1);

        sensitivityBackground = transform.Find("SensitivityBackground");
        sensitivityBackground.localScale = new Vector3(sensitivityBackground.localScale.x * scale.x, sensitivityBackground.localScale.y * scale.x, sensitivityBackground.localScale.z);

        Vector3 bgLowerLeftInLocalSpace = new Vector3(sensitivityBackground.localPosition.x - sensitivityBackground.localScale.x / 2, sensitivityBackground.localPosition.y - sensitivityBackground.localScale.y / 2, sensitivityBackground.localPosition.z);
        Vector3 worldPointToScreen = Camera.main.WorldToScreenPoint(transform.TransformPoint(bgLowerLeftInLocalSpace));
        // Screen width minus twice the background's left screen offset, passed to the lever as its
        // horizontal travel.
        float maxScreenX = Screen.width - worldPointToScreen.x * 2f;

        Transform sensitivityBackgroundLampsTransform = transform.Find("SensitivityLampsBackground");
        sensitivityBackgroundLampsTransform.localScale = new Vector3(sensitivityBackgroundLampsTransform.localScale.x * scale.x, sensitivityBackgroundLampsTransform.localScale.y * scale.y, sensitivityBackgroundLampsTransform.localScale.z);
        sensitivityBackgroundLampsTransform.parent = sensitivityBackground;
        sensitivityBackgroundLampsTransform.localPosition = new Vector3(0, 0.9f * (BASE_SCREEN_RATIO / Camera.main.aspect), 0);

        sensitivityLamps = new Lamp[NUMBER_OF_SENSITIVITY_LAMPS];

        for (int i = 0; i < NUMBER_OF_SENSITIVITY_LAMPS; i++)
        {
            sensitivityLamps[i] = (GameObject.Instantiate(sensitivityLampPrefab, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<Lamp>();
            sensitivityLamps[i].transform.parent = sensitivityBackground;
            // Places lamp i at x = -0.5 + (i + 1) / 16, so the lamps run from -0.4375 to 0.4375
            // with a margin on each side.
            sensitivityLamps[i].transform.localPosition = new Vector3(-0.5f + ((i + 1) / RASTER_STEPS), 0.9f * (BASE_SCREEN_RATIO / Camera.main.aspect), -1f);
            sensitivityLamps[i].SetState(Lamp.State.Off);
        }

        GameObject knobGO = GameObject.Instantiate(knobPrefab, new Vector3(sensitivityBackground.position.x, sensitivityBackground.position.y, -3f), Quaternion.identity) as GameObject;
        knob = knobGO.AddComponent<RasteredLever>();
        knob.Initialize(RasteredLever.LeverType.Sensitivity, DEFAULT_SENSITIVITY, worldPointToScreen, maxScreenX);
        knob.transform.parent = sensitivityBackground;

        maxLamp = 0;
        highestLampDisplayed = 0;
    }

    public void Initialize(State s, AudioManager aM)
    {
        state = s;
        audioManager = aM;
        knob.Initialize(state, audioManager);
        knob.SetPositionRemotely(state.GetPreferenceSensitivityKnobPos());
    }

    void Update()
    {
        if (highestLampDisplayed > maxLamp)
        {
            // Turns off one lamp per LAMP_FADE_OUT seconds, so a fall in level steps down
            // gradually.
            if (Time.time > highestLampTimestamp + LAMP_FADE_OUT)
            {
                sensitivityLamps[highestLampDisplayed - 1].SetState(Lamp.State.Off);
                highestLampDisplayed--;
                highestLampTimestamp = Time.time;
            }
        }
    }

    public void Display(float max)
    {
        // Peaks below the lever's raster step set the target to 0, leaving Update to fade every
        // lamp out.
        if (max < RasteredLever.RASTER)
        {
            maxLamp = 0;
        }
        else
        {
            // Example: a peak of 0.5 gives 0.5 / (1/15) = 7.5, which rounds up to 8 lamps. The
            // result is clamped to 1 through 15.
            maxLamp = (int)Mathf.Clamp(Mathf.Ceil(max / LAMP_RESOLUTION), 1, NUMBER_OF_SENSITIVITY_LAMPS);

            if (maxLamp > highestLampDisplayed)
            {
                for (int i = highestLampDisplayed; i < maxLamp; i++)
                {
                    // Lamp numbers below the knob position are yellow, and the rest are red.
                    if (i + 1 < knob.pos)
                    {
                        sensitivityLamps[i].SetState(Lamp.State.Yellow);
                    }
                    else
                    {
                        sensitivityLamps[i].SetState(Lamp.State.Red);
                    }
                }

                highestLampDisplayed = maxLamp;
                highestLampTimestamp = Time.time;
            }
        }
    }

    public void CheckLamps(float max)
    {
        // Local count for the new threshold, leaving the field unchanged. A threshold of 0.25
        // gives 3.75, which rounds up to 4.
        int maxLamp = (int)Mathf.Clamp(Mathf.Ceil(max / LAMP_RESOLUTION), 1, NUMBER_OF_SENSITIVITY_LAMPS);

        for (int i = 0; i < maxLamp; i++)
        {
            if (sensitivityLamps[i].GetState() == Lamp.State.Red)
            {
                sensitivityLamps[i].SetState(Lamp.State.Yellow);
            }
        }

        // Lit lamps at or above the threshold count turn red.
        for (int i = maxLamp; i < highestLampDisplayed; i++)
        {
            if (sensitivityLamps[i].GetState() == Lamp.State.Yellow)
            {
                sensitivityLamps[i].SetState(Lamp.State.Red);
            }
        }
    }

    public void ReceiveSensitivityKnobPos(int pos)
    {
        knob.SetPositionRemotely(pos);
    }
}
