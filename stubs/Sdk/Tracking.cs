// Stand-in for the AR SDK's device layer (tracking, intro, gaze input): MonoBehaviours placed in the scene.
// The host says when the cube is found or lost and where the gaze rests; nothing is tracked or shown.
// What the host feeds in runs the game's code as the engine runs its messages: an exception is logged and the game goes on.
using UnityEngine;
using UnityEngine.Events;

public class MergeMultiTarget : MonoBehaviour
{
    public static MergeMultiTarget instance;
    public event System.Action OnTrackingFound;
    public event System.Action OnTrackingLost;

    void Awake() { instance = this; }

    /// <summary>Host side: the cube is found.</summary>
    public void Found()
    {
        if (OnTrackingFound != null) Engine.Guard(OnTrackingFound);
    }

    /// <summary>Host side: the cube is lost.</summary>
    public void Lost()
    {
        if (OnTrackingLost != null) Engine.Guard(OnTrackingLost);
    }
}

/// <summary>There is no intro to show: starting it completes it.</summary>
public class IntroSequencer : MonoBehaviour
{
    public static IntroSequencer instance;
    public event System.Action OnIntroSequenceComplete;

    void Awake() { instance = this; }

    public void StartIntroSequencer()
    {
        if (OnIntroSequenceComplete != null) OnIntroSequenceComplete();
    }
}

public interface GazeResponder
{
    void OnGazeEnter();
    void OnGazeExit();
    void OnGazeTrigger();
    void OnGazeTriggerEnd();
}

public class BasicGazeButton : MonoBehaviour, GazeResponder
{
    public UnityEvent OnGazeStart;
    public UnityEvent OnGazeEnd;
    public UnityEvent OnGazeInput;
    public UnityEvent OnGazeInputEnd;

    public virtual void OnGazeEnter() { OnGazeStart.Invoke(); }
    public virtual void OnGazeExit() { OnGazeEnd.Invoke(); }
    public virtual void OnGazeTrigger() { OnGazeInput.Invoke(); }
    public virtual void OnGazeTriggerEnd() { OnGazeInputEnd.Invoke(); }
}

/// <summary>Head gaze: the host aims it at a responder or away, and presses and releases.</summary>
public class GazeCaster : MonoBehaviour
{
    public static GazeCaster instance;
    public event System.Action OnGaze_InputDown;
    public event System.Action OnGaze_InputUp;
    GazeResponder gazed, triggered;

    void Awake() { instance = this; }

    public bool GetCurrentGazeState() { return gazed != null; }

    /// <summary>A real gaze is a ray: it lands only on an active responder whose collider is enabled.</summary>
    public static bool CanLandOn(GazeResponder responder)
    {
        Component c = responder as Component;
        Collider collider = c == null ? null : c.GetComponent<Collider>();
        return c != null && c.gameObject.activeInHierarchy && collider != null && collider.enabled;
    }

    /// <summary>Host side: aims at the responder; false when the gaze can't land on it.</summary>
    public bool Aim(GazeResponder responder)
    {
        if (!CanLandOn(responder)) return false;
        if (gazed == responder) return true;
        AimAway();
        gazed = responder;
        Engine.Guard(responder.OnGazeEnter);
        return true;
    }

    /// <summary>Host side: the gaze leaves whatever it rests on.</summary>
    public void AimAway()
    {
        GazeResponder left = gazed;
        gazed = null;
        if (left != null && (Object)(left as Component) != null) Engine.Guard(left.OnGazeExit);
    }

    public void Press()
    {
        if (OnGaze_InputDown != null) Engine.Guard(OnGaze_InputDown);
        triggered = gazed;
        if (triggered != null) Engine.Guard(triggered.OnGazeTrigger);
    }

    public void Release()
    {
        if (OnGaze_InputUp != null) Engine.Guard(OnGaze_InputUp);
        GazeResponder ended = triggered;
        triggered = null;
        if (ended != null && (Object)(ended as Component) != null) Engine.Guard(ended.OnGazeTriggerEnd);
    }

    /// <summary>The ray leaves a responder that is hidden or whose collider is turned off.</summary>
    void Update()
    {
        if (gazed != null && !CanLandOn(gazed)) AimAway();
    }
}
