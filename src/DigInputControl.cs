/*
 * Turns gaze-caster press and release into building or destroying cubes aimed at by the main
 * camera. Update raycasts each frame, remembers the struck Cube or SpecialObject with its surface
 * normal, and moves the highlight; StartShooting and StopShooting, hooked to the caster in Start,
 * bracket a press. A release within 0.5 s acts once on the remembered target, while holding longer
 * makes Update repeat the action on a shrinking interval. Lost tracking, a true gaze state or
 * DisableGameControls stop all of this, and the callbacks report each build, destroy and command
 * change.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DigInputControl : MonoBehaviour {
    public InputCommand currentCommand { get; private set; }

    private bool isShooting;
    /// <summary>
    /// Seconds since the last press; reset by StartShooting and advanced only in Update frames that
    /// pass the tracking and gaze checks.
    /// </summary>
    private float tapHoldDuration;
    /// <summary>
    /// Seconds since the last repeated action; not reset on press, so the first repeat can fire as
    /// soon as the hold passes 0.5 s.
    /// </summary>
    private float blockDigDuration;
    private float speedMultiplier = 1f;
    private Transform lastHit;
    private Vector3 lastHitNormal = Vector3.zero;

    public Callback<int> OnBuildCube;
    public Callback<int> OnDestroyCube;
    public Callback<InputCommand> OnCommandSwitch;

    private bool controlsDisabled;

    private void Start() {
        GazeCaster.instance.OnGaze_InputDown += StartShooting;
        GazeCaster.instance.OnGaze_InputUp += StopShooting;
        currentCommand = InputCommand.BUILD;

    }

    private void StartShooting() {
        isShooting = true;
        tapHoldDuration = 0;
        speedMultiplier = 1f;
    }

    private void StopShooting() {
        isShooting = false;
        bool isGazing = GazeCaster.instance.GetCurrentGazeState();

        if(!DigTrackableEventHandler.isTracking) {
            return;
        }

        if (isGazing) {
            return;
        }

        if (controlsDisabled)
        {
            return;
        }

        // Tap path: a release after 0.3 s on a Cube in BUILD builds once and reports the current
        // cube type; after 0.7 s nothing happens here because Update already handled the hold.
        if (lastHit != null && tapHoldDuration < 0.5f) {
            if (currentCommand == InputCommand.BUILD) {
                if(lastHit.tag != "SpecialObject") {
                    Build();
                    if (OnBuildCube != null) {
                        OnBuildCube.Invoke(CubeGenerator.ins.GetCurrentCubeType());
                    }
                }
            } else {
                if(OnDestroyCube != null) {
                    // The reported type comes from MiniCube when present, otherwise from
                    // SpecialObj, and it is sent before the target's Die is called.
                    OnDestroyCube.Invoke(lastHit.transform.GetComponent<MiniCube>() != null ? lastHit.transform.GetComponent<MiniCube>().info.cubeType : lastHit.transform.GetComponent<SpecialObj>().info.cubeType);
                }
                if (lastHit.transform.GetComponent<MiniCube>() != null) {
                    lastHit.transform.GetComponent<MiniCube>().Die();
                }
                if (lastHit.transform.GetComponent<SpecialObj>() != null) {
                    lastHit.transform.GetComponent<SpecialObj>().Die();

                }
            }
        }
    }

    public void DisableGameControls()
    {
        controlsDisabled = true;
    }

    public void EnableGameControls()
    {
        controlsDisabled = false;
    }

    private void Update() {
        if (!DigTrackableEventHandler.isTracking) {
            lastHit = null;
            blockDigDuration = 0;
            return;
        }

        bool isGazing = GazeCaster.instance.GetCurrentGazeState();

        // Clearing lastHit here means a release in this state has no target to act on.
        if (isGazing || controlsDisabled) {
            lastHit = null;
            return;
        }
        
        tapHoldDuration += Time.deltaTime;
        blockDigDuration += Time.deltaTime;

        // Raycast
        RaycastHit hit;

        // Position, Direction, Raycast Output, Raycast Length
        if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.TransformDirection(Vector3.forward), out hit, 10f)) {
            if(hit.transform.tag == "Cube" || hit.transform.tag == "SpecialObject") {
                lastHit = hit.transform;
                lastHitNormal = hit.normal;
                if(currentCommand == InputCommand.BUILD && lastHit.tag != "SpecialObject") {
                    CubeGenerator.ins.ShowHighlightCube(lastHit, lastHitNormal, true);
                }
                else
                {
                    CubeGenerator.ins.ShowHighlightCube(lastHit, lastHitNormal, false);
                }
            }
            else {
                lastHit = null;
                CubeGenerator.ins.HideHighlightCube();
            }
            
            // Build repeats lower the multiplier by 0.05 down to 0.75, so intervals run 0.25,
            // 0.2375, 0.225 and so on to 0.1875 s; destroy repeats lower it by 0.1 down to 0.4,
            // reaching 0.1 s. The timer is reset even when there was no target.
            if(isShooting && tapHoldDuration > 0.5f && blockDigDuration > 0.25f*speedMultiplier) {
                if (currentCommand == InputCommand.BUILD && lastHit != null) {
                    speedMultiplier -= 0.05f;
                    speedMultiplier = Mathf.Clamp(speedMultiplier, 0.75f, 1f);
                    if (lastHit.tag != "SpecialObject")
                    {
                        Build();
                        if (OnBuildCube != null)
                        {
                            OnBuildCube.Invoke(CubeGenerator.ins.GetCurrentCubeType());
                        }
                    }
                } else if (lastHit != null) {
                    speedMultiplier -= 0.1f;
                    speedMultiplier = Mathf.Clamp(speedMultiplier, 0.4f, 1f);
                    if (OnDestroyCube != null) {
                        OnDestroyCube.Invoke(lastHit.transform.GetComponent<MiniCube>() != null ? lastHit.transform.GetComponent<MiniCube>().info.cubeType : lastHit.transform.GetComponent<SpecialObj>().info.cubeType);
                    }
                    if (lastHit.transform.GetComponent<MiniCube>() != null)
                    {
                        lastHit.transform.GetComponent<MiniCube>().Die();
                    }
                    if (lastHit.transform.GetComponent<SpecialObj>() != null)
                    {
                        lastHit.transform.GetComponent<SpecialObj>().Die();
                    }

                }
                blockDigDuration = 0;
            }

        } else {
            lastHit = null;
            CubeGenerator.ins.HideHighlightCube();
        }
    }

    /// <summary>
    /// Uses the normal stored by the same raycast that set lastHit.
    /// </summary>
    private void Build() {
        if(lastHit != null) {
            CubeGenerator.ins.SpownHitCube(lastHit, lastHitNormal);
        }
    }

    /// <summary>
    /// OnCommandSwitch fires even when the new command equals the old one.
    /// </summary>
    public void SetInputCommand(InputCommand command) {
        currentCommand = command;
        if (OnCommandSwitch != null) {
            OnCommandSwitch.Invoke(currentCommand);
        }
    }

    public void SwapInputCommand() {
        if (currentCommand == InputCommand.BUILD) {
            currentCommand = InputCommand.DESTROY;
        } else {
            currentCommand = InputCommand.BUILD;
        }
        if (OnCommandSwitch != null) {
            OnCommandSwitch.Invoke(currentCommand);
        }
    }
}
