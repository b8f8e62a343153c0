/*
 * Shows a webcam or playback texture on a plane that hangs off its parent transform, and lets one
 * finger turn it to one of four quarter-turn corners or two fingers resize it. Awake sizes the
 * plane from the camera aspect. Initialize must then supply the monitor and game before Select or
 * LateUpdate touch them, and it applies the stored corner. Select starts a turn with the first
 * finger and switches to Zoom on a second, different finger. LateUpdate then drives the Selected,
 * Zoom and Resting modes. Resting eases the plane to its target rotation, saves the corner to the
 * preferences and drops back to Off.
 */
using UnityEngine;

/// <summary>
/// Renders video on a plane.
/// </summary>
public class VideoPreview : MonoBehaviour
{
    /// <summary>
    /// The corner the VideoPreview is currently stationed at.
    /// </summary>
    public Corners corner;

    /// <summary>
    /// The mode of the VideoPreview.
    /// </summary>
    public VideoPreviewModes mode;

    //The Corners the VideoPreview can be anchored at.
    public enum Corners
    {
        /// <summary>
        /// Values 0 to 3 are the number of -90 degree Z steps Initialize applies to the Awake
        /// rotation, so UpRight and DownLeft are the two sideways orientations.
        /// </summary>
        UpLeft,
        UpRight,
        DownRight,
        DownLeft
    }

    //The modes the VideoPreview can operate in.
    public enum VideoPreviewModes
    {
        /// <summary>
        /// Off is idle, Selected follows one finger turning, Zoom follows two fingers, and Resting
        /// animates to restRotation before returning to Off.
        /// </summary>
        Off,
        Selected,
        Resting,
        Zoom
    }
    
    private Material videoPreviewMaterial;
    private Transform anchor;
    private Game game;
    private Monitor monitor;
    private State state;
    /// <summary>
    /// The starting width is Camera.main.aspect times this fraction.
    /// </summary>
    private static float MAX_WIDTH = 0.85f;
    /// <summary>
    /// Degrees of live drag rotation past which a quarter turn is committed.
    /// </summary>
    private static int ANGLE_TURN_THRESHOLD = 10;
    private static float BASE_SCREEN_RATIO = 0.6f;
    private Vector3 baseScale;
    private float aspectRatio;
    private VideoPreviewModes previousMode;
    private Vector2 upperLeftCorner;
    private int finger;
    private int finger2;
    private float pixelSize;
    private float angle;
    private float perimeter;
    private float radius;
    private Vector3 restPosition;
    private float restDuration;
    private Quaternion restRotation;
    private Quaternion currentRestRotation;
    private float zoom2FingerDistance;
    private bool isBackgroundDimmed;
    private Corners quadrant;
    private Vector2 moveStart;

    // Use this for initialization
    void Awake()
    {
        // With aspect 16/9 this gives 0.6 * (0.6 / 1.778) = 0.2025, so the starting size is 1.511
        // wide by 0.306 high.
        aspectRatio = VideoPreview.BASE_SCREEN_RATIO * (VideoPreview.BASE_SCREEN_RATIO / Camera.main.aspect);
        anchor = transform.parent;
        ScaleLocal(Camera.main.aspect * VideoPreview.MAX_WIDTH, (Camera.main.aspect * VideoPreview.MAX_WIDTH) * aspectRatio);
        baseScale = transform.localScale;
        // Converts a touch distance in pixels into the plane's units, for example 1.778 / 1920 ≈
        // 0.000926 per pixel.
        pixelSize = Camera.main.aspect / Screen.width;
        isBackgroundDimmed = false;

        // monitor is still null here, so only upperLeftCorner is computed and no timestamp is
        // placed.
        SetUpperLeftCorner();

        corner = Corners.UpLeft;
        videoPreviewMaterial = GetComponent<MeshRenderer>().material;
        // The Awake rotation counts as the UpLeft orientation, and every later rest rotation is
        // built on it.
        restRotation = transform.rotation;
    }

    /// <summary>
    /// Second phase of initialization
    /// This sets the previewRotation from the preferences.
    /// </summary>
    /// <param name="m"></param>
    /// <param name="g"></param>
    public void Initialize(Monitor m, Game g)
    {
        this.monitor = m;
        this.game = g;
        this.state = game.state;

        int newCorner = GetPreferenceVideoPreviewRotation();
        if (newCorner != (int)corner)
        {
            corner = (Corners)newCorner;
            // A stored corner of 2 (DownRight) rotates the plane -180 degrees about Z.
            restRotation *= Quaternion.Euler(0, 0, -90 * newCorner);
            currentRestRotation = restRotation;
            transform.rotation = restRotation;
            // In a sideways corner the plane's on-screen width and height are swapped, so the
            // vertical base size is used.
            if (corner == Corners.UpRight || corner == Corners.DownLeft)
            {
                ResetScaleToBaseScale(true);
            }
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (mode == VideoPreviewModes.Selected)
        {
            // While the finger moves, the plane follows it live; Turn writes the signed angle that
            // the threshold check below reads.
            if (game.gameInput.isTouchMoved[finger])
            {
                // Turn
                Vector2 move = game.gameInput.touchPosition[finger];
                Vector2 director = move - moveStart;
                bool isMoveHorizontal = Mathf.Abs(director.x) > Mathf.Abs(director.y);

                // The quadrant where the touch began and the dominant drag axis decide the turn
                // direction. For example, in UpLeft a drag of (30, -50) is mostly vertical with
                // negative y, so it turns counter-clockwise.
                switch (quadrant)
                {
                    case Corners.UpLeft:
                        if (isMoveHorizontal && director.x > 0 || !isMoveHorizontal && director.y > 0)
                        {
                            TurnCW(move);
                        }
                        else
                        {
                            TurnCCW(move);
                        }
                        break;
                    case Corners.UpRight:
                        if (isMoveHorizontal && director.x > 0 || !isMoveHorizontal && director.y < 0)
                        {
                            TurnCW(move);
                        }
                        else
                        {
                            TurnCCW(move);
                        }
                        break;
                    case Corners.DownRight:
                        if (isMoveHorizontal && director.x < 0 || !isMoveHorizontal && director.y < 0)
                        {
                            TurnCW(move);
                        }
                        else
                        {
                            TurnCCW(move);
                        }
                        break;
                    case Corners.DownLeft:
                        if (isMoveHorizontal && director.x < 0 || !isMoveHorizontal && director.y > 0)
                        {
                            TurnCW(move);
                        }
                        else
                        {
                            TurnCCW(move);
                        }
                        break;
                }
            }
            // A negative angle (from TurnCW) moves the corner UpLeft to UpRight to DownRight to
            // DownLeft, and a positive angle moves it the other way. Switching to Resting lets the
            // Resting block below run in this same frame.
            if (Mathf.Abs(angle) > ANGLE_TURN_THRESHOLD)
            {
                restRotation = currentRestRotation * Quaternion.Euler(0, 0, Mathf.Sign(angle) * 90);

                switch (corner)
                {
                    case Corners.UpLeft:
                        if (Mathf.Sign(angle) < 0)
                        {
                            corner = Corners.UpRight;
                        }
                        else
                        {
                            corner = Corners.DownLeft;
                        }
                        break;
                    case Corners.UpRight:
                        if (Mathf.Sign(angle) < 0)
                        {
                            corner = Corners.DownRight;
                        }
                        else
                        {
                            corner = Corners.UpLeft;
                        }
                        break;
                    case Corners.DownRight:
                        if (Mathf.Sign(angle) < 0)
                        {
                            corner = Corners.DownLeft;
                        }
                        else
                        {
                            corner = Corners.UpRight;
                        }
                        break;
                    case Corners.DownLeft:
                        if (Mathf.Sign(angle) < 0)
                        {
                            corner = Corners.UpLeft;
                        }
                        else
                        {
                            corner = Corners.DownRight;
                        }
                        break;
                }
                mode = VideoPreviewModes.Resting;
            }

            // Releasing before the threshold sends the plane back to the rotation it started from.
            if (game.gameInput.isTouchUp[finger])
            {
                restRotation = currentRestRotation;
                mode = VideoPreviewModes.Resting;
            }
        }

        if (mode == VideoPreviewModes.Resting)
        {
            // restDuration is the Slerp factor and grows by deltaTime each frame from the current
            // rotation, so the plane reaches the target within about a second. Unity's Quaternion
            // equality is approximate, so the check below ends the animation once the plane is
            // close.
            transform.rotation = Quaternion.Slerp(transform.rotation, restRotation, restDuration);
            restDuration += Time.deltaTime;
            if (transform.rotation == restRotation)
            {
                // A changed rest rotation means a new corner. If dimmed, the plane keeps its
                // zoomed size, clamped to fit; otherwise it returns to the base size for the new
                // orientation.
                if (restRotation != currentRestRotation)
                {
                    if (corner == Corners.UpRight || corner == Corners.DownLeft)
                    {
                        if (isBackgroundDimmed)
                        {
                            ScaleBasedOnOrientation(true);
                        }
                        else
                        {
                            ResetScaleToBaseScale(true);
                        }
                    }
                    else
                    {
                        if (isBackgroundDimmed)
                        {
                            ScaleBasedOnOrientation(false);
                        }
                        else
                        {
                            ResetScaleToBaseScale(false);
                        }
                    }
                }
                else if (isBackgroundDimmed && previousMode != VideoPreviewModes.Zoom)
                {
                    OnDimClick();

                }
                game.ResetAudioActivityTimer();
                mode = VideoPreviewModes.Off;
                // Saving the corner lets the next Initialize restore it. Reset then makes
                // restRotation the starting point for the next turn.
                state.SetPreferenceVideoPreviewRotation((int)corner);
                Reset();
            }
        }

        if (mode == VideoPreviewModes.Zoom)
        {
            float newDistance = Vector2.Distance(game.gameInput.touchPosition[finger], game.gameInput.touchPosition[finger2]);
            // Finger spread is normalised by screen height and added to both axes. For example, a
            // spread growing by 108 px on a 1080 px screen adds 0.1 to x and to y.
            float zoomVector = (newDistance - zoom2FingerDistance) / Screen.height;
            Vector3 newScale = new Vector3(transform.localScale.x + zoomVector, transform.localScale.y + zoomVector, 1);
            // The size is checked along the on-screen width axis, which is localScale.x upright
            // and localScale.y sideways.
            float scale = (corner == Corners.UpLeft || corner == Corners.DownRight) ? newScale.x : newScale.y;

            // A size outside 0.7 times the base width and the camera aspect is ignored.
            // zoom2FingerDistance then stays at the last accepted spread, so later moves are
            // measured from there.
            if (scale < Camera.main.aspect && scale > baseScale.x * 0.7f)
            {
                transform.localScale = newScale;
                zoom2FingerDistance = newDistance;
                // Growing past the base width dims the background with OnDimClick as its callback,
                // and shrinking back to the base width closes it again.
                if (!isBackgroundDimmed && newScale.x > baseScale.x)
                {
                    monitor.AddVideoDimBackground(OnDimClick);
                    isBackgroundDimmed = true;
                }
                else if (isBackgroundDimmed && newScale.x <= baseScale.x)
                {
                    monitor.CloseDialog();
                    isBackgroundDimmed = false;
                }
            }

            // Lifting either finger ends the zoom. Marking previousMode as Zoom stops Resting from
            // undoing the dim.
            if (game.gameInput.isTouchUp[finger] || game.gameInput.isTouchUp[finger2])
            {
                restRotation = currentRestRotation;
                mode = VideoPreviewModes.Resting;
                previousMode = VideoPreviewModes.Zoom;
            }
        }
    }

    /// <summary>
    /// OnDimClick In case of a Zoom into scaling and the background gets dimmed.
    /// </summary>
    private void OnDimClick()
    {
        // Closes the dim dialog and returns the plane to the base size for its current
        // orientation.
        monitor.CloseDialog();
        if (corner == Corners.UpRight || corner == Corners.DownLeft)
        {
            ResetScaleToBaseScale(true);
        }
        else
        {
            ResetScaleToBaseScale(false);
        }

        isBackgroundDimmed = false;
    }


    /// <summary>
    /// Resets the SetPosition.
    /// </summary>
    public void SetPosition()
    {
        // The rest position sits at upperLeftCorner. Its distance from the parent is the radius of
        // the circle that GetAngleOnCircle measures arcs against. This must run before turning,
        // with a nonzero radius, or that division has no finite result.
        restPosition = new Vector3(upperLeftCorner.x, upperLeftCorner.y, transform.position.z);
        Vector2 direction = new Vector2(anchor.position.x, anchor.position.y) - new Vector2(restPosition.x, restPosition.y);
        radius = direction.magnitude;
        perimeter = 2 * Mathf.PI * radius;
    }

    /// <summary>
    /// Sets the preview to the rendering of the given webcam.
    /// </summary>
    /// <param name="webcamTexture">Webcam texture.</param>
    /// <param name="width">Width.</param>
    /// <param name="height">Height.</param>
    public void SetPreviewToWebcamTexture(WebCamTexture webcamTexture, int width, int height)
    {
        videoPreviewMaterial.mainTexture = webcamTexture;
        // Resizes the plane to the webcam frame's proportions.
        ScaleDimension(width, height);
    }

    /// <summary>
    /// Sets the preview to the rendering of the given image.
    /// </summary>
    /// <param name="texture2D">Texture2 d.</param>
    /// <param name="width">Width.</param>
    /// <param name="height">Height.</param>
    public void SetPreviewToPlaybackTexture(Texture2D texture2D, int width, int height)
    {
        videoPreviewMaterial.mainTexture = texture2D;
        // Resizes the plane to the image's proportions.
        ScaleDimension(width, height);
    }

    /// <summary>
    /// Resets the preview texture.
    /// </summary>
    public void ResetPreviewTexture()
    {
        videoPreviewMaterial.mainTexture = null;
    }

    /// <summary>
    /// Scales the dimension.
    /// </summary>
    /// <param name="width">Width.</param>
    /// <param name="height">Height.</param>
    public void ScaleDimension(int width, int height)
    {
        // The height is kept and the width follows the source. For example, at 1280x720 the ratio
        // is 0.5625, so a height of 0.306 gives a width of 0.544. baseScale takes this new size.
        aspectRatio = (float)height / width;
        ScaleLocal(baseScale.y / aspectRatio, baseScale.y);
        baseScale = transform.localScale;
        SetUpperLeftCorner();
    }

    /// <summary>
    /// Scales local.
    /// </summary>
    /// <param name="newX">New x.</param>
    /// <param name="newY">New y.</param>
    private void ScaleLocal(float newX, float newY)
    {
        Vector3 scale = transform.localScale;
        scale.x = newX;
        scale.y = newY;
        transform.localScale = scale;
    }

    /// <summary>
    /// Resets the scale to base scale.
    /// </summary>
    public void ResetScaleToBaseScale(bool isVertical)
    {
        if (isVertical)
        {
            // The x axis gets baseScale.y and the y axis gets baseScale.y * aspectRatio. For
            // example, a base of (0.544, 0.306) at ratio 0.5625 gives (0.306, 0.172).
            ScaleLocal(baseScale.y, baseScale.y * aspectRatio);
        }
        else
        {
            ScaleLocal(baseScale.x, baseScale.y);
        }

        SetUpperLeftCorner();
    }


    /// <summary>
    /// Scales based on orientation, for the dimming in of the background.
    /// </summary>
    /// <param name="isVertical">If set to <c>true</c> is vertical.</param>
    public void ScaleBasedOnOrientation(bool isVertical)
    {
        if (isVertical)
        {
        }
        else
        {
            // If the height exceeds the camera aspect, both axes shrink by the same factor so the
            // height equals the aspect. For example, a height of 2.0 at aspect 1.778 gives a
            // factor of 0.889.
            if (transform.localScale.y > Camera.main.aspect)
            {
                float scaleFactor = Camera.main.aspect / transform.localScale.y;
                ScaleLocal(transform.localScale.x * scaleFactor, transform.localScale.y * scaleFactor);
            }
        }

        SetUpperLeftCorner();
    }

    //Set the upper left corner based on the the scale of the VideoPreview.
    private void SetUpperLeftCorner()
    {
        // A sideways plane shows localScale.y across and localScale.x up, so the corner is the
        // centre minus half the on-screen width and plus half the on-screen height.
        if (corner == Corners.UpRight || corner == Corners.DownLeft)
        {
            upperLeftCorner = new Vector2(transform.position.x - (transform.localScale.y / 2.0f), transform.position.y + (transform.localScale.x / 2.0f));
        }
        else
        {
            upperLeftCorner = new Vector2(transform.position.x - (transform.localScale.x / 2.0f), transform.position.y + (transform.localScale.y / 2.0f));
        }

        // monitor is null when this is called from Awake, so the timestamp is only placed after
        // Initialize.
        if (monitor)
        {
            monitor.PositionTimestamp(upperLeftCorner);
        }
        
    }

    /// <summary>
    /// Selects the VideoPreview for turning or zooming.
    /// </summary>
    public void Select(GUITouchDown gT)
    {
        Game.MyDebug("VideoPreview Select " + gT.finger + " " + mode);
        // A second, different finger while Selected starts a zoom from the current finger spread.
        // Any other touch, including a new finger during Zoom, restarts a plain selection.
        if (mode == VideoPreviewModes.Selected && gT.finger != finger)
        {
            // Zoom
            Game.MyDebug("Start Zoom");
            mode = VideoPreviewModes.Zoom;
            finger2 = gT.finger;
            zoom2FingerDistance = Vector2.Distance(game.gameInput.touchPosition[finger], game.gameInput.touchPosition[finger2]);
        }
        else
        {
            // Select
            Game.MyDebug("Start Select");
            finger = gT.finger;
            // Reset comes before the mode change so the turn starts from the current rest rotation
            // with a zero angle.
            Reset();
            mode = VideoPreviewModes.Selected;
            monitor.ActivateTransmission();
            moveStart = game.gameInput.touchPosition[finger];
            // The quadrant comes from the world hit point: its x against zero and its y against
            // the plane's centre.
            Vector3 moveStartVector = game.gameInput.hit.point;
            if (moveStartVector.x < 0)
            {
                if (moveStartVector.y > transform.position.y)
                {
                    quadrant = Corners.UpLeft;
                }
                else
                {
                    quadrant = Corners.DownLeft;
                }
            }
            else
            {
                if (moveStartVector.y > transform.position.y)
                {
                    quadrant = Corners.UpRight;
                }
                else
                {
                    quadrant = Corners.DownRight;
                }
            }
        }

        if (monitor)
        {
            monitor.HideTimestamp();
        }
        
    }

    /// <summary>
    /// Resets back into the rest rotation
    /// </summary>
    private void Reset()
    {
        // Clearing angle keeps a stale turn from passing the threshold, and a zero restDuration
        // restarts the Slerp.
        angle = 0.0f; restDuration = 0.0f;
        transform.rotation = restRotation;
        currentRestRotation = restRotation;
        previousMode = VideoPreviewModes.Off;
    }

    /// <summary>
    /// Turns the VideoPreview clockwise
    /// </summary>
    /// <param name="move">Move.</param>
    private void TurnCW(Vector2 move)
    {
        // Only the drag distance is used, not its direction, and the negative sign makes the angle
        // clockwise.
        transform.rotation = currentRestRotation * Quaternion.Euler(0, 0, this.GetAngleOnCircle(-Vector2.Distance(moveStart, move)));
    }

    /// <summary>
    /// Turns the VideoPreview counter clockwise.
    /// </summary>
    /// <param name="move">Move.</param>
    private void TurnCCW(Vector2 move)
    {
        transform.rotation = currentRestRotation * Quaternion.Euler(0, 0, this.GetAngleOnCircle(Vector2.Distance(moveStart, move)));
    }


    /// <summary>
    /// Gets the angle of the VideoPreview on its hypothetical orbit.
    /// </summary>
    /// <returns>The angle on circle.</returns>
    /// <param name="vectorLength">Vector length.</param>
    private float GetAngleOnCircle(float vectorLength)
    {
        // Converts the drag to an arc length and then to the fraction of a full circle. For
        // example, with a radius of 1 and a drag of 200 px at 0.000926 per pixel, the arc is 0.185
        // of a 6.283 circumference, or about 10.6 degrees, just past the threshold. The result is
        // also stored in the angle field for LateUpdate to read.
        angle = ((vectorLength * pixelSize) / perimeter) * 360;
        return angle;
    }

    /// <summary>
    /// Gets the preference VideoPreview rotation.
    /// </summary>
    /// <returns>The preference video preview rotation.</returns>
    private int GetPreferenceVideoPreviewRotation()
    {
        int videoPreviewRotation = state.GetPreferenceVideoPreviewRotation();
        // A value of -1 means no corner is stored, so UpLeft is used, or DownRight for an Android
        // client. The chosen value is written back so later starts read it directly.
        if (videoPreviewRotation == -1)
        {
            videoPreviewRotation = (int)Corners.UpLeft;
            // If the app starts on a client on Android, we need to rotate the video preview for reasonable ergonomics
            if (monitor.mode == Monitor.Modes.Client && Application.platform == RuntimePlatform.Android)
            {
                videoPreviewRotation = (int)Corners.DownRight;
            }
        }

        state.SetPreferenceVideoPreviewRotation(videoPreviewRotation);
        return videoPreviewRotation;
    }
}
