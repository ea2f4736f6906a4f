/*
 * Reacts to MergeMultiTarget tracking. When the target is found, it adds layers 18 and 20 to the
 * main camera's culling mask, activates objectsToHide and plays a sound. When tracking is lost, it
 * does the reverse. The static isTracking flag mirrors the current state for any reader.
 */
using UnityEngine;

public class DigTrackableEventHandler : MonoBehaviour {

    /// <summary>
    /// Static, so it holds one value for all instances.
    /// </summary>
    public static bool isTracking = false;

    public AudioClip trackingLostSound;
    public AudioClip trackingFoundSound;

    public delegate void TrackingEvent();
    public event TrackingEvent OnTrackingFound;
    public event TrackingEvent OnTrackingLost;

    [Tooltip("These are the objects that should disable when the tracker is lost and enable when the tracker is found.")]
    public GameObject[] objectsToHide;


	void Start () {
        MergeMultiTarget.instance.OnTrackingFound += HandleTrackingFound;
        MergeMultiTarget.instance.OnTrackingLost += HandleTrackingLost;
	}
	
    void HandleTrackingFound () {
        isTracking = true;

        // OR-ing in a bit makes the camera render that layer. AND-ing with the inverted bit in the
        // lost handler removes it again, and both operations leave other layers unchanged.
        Camera.main.cullingMask = Camera.main.cullingMask | 1 << 18;
        Camera.main.cullingMask = Camera.main.cullingMask | 1 << 20;
        if (objectsToHide != null)
        {
            for (int i = 0; i < objectsToHide.Length; i++)
            {
                if (objectsToHide[i] != null)
                {
                    objectsToHide[i].SetActive(true);
                }
            }
        }
        // Both sounds are optional, and either can be left unset.
        if (trackingFoundSound != null)
        {
            AudioManager.ins.GetComponent<AudioSource>().PlayOneShot(trackingFoundSound);
        }
    }

    void HandleTrackingLost () {
        isTracking = false;
        Camera.main.cullingMask = Camera.main.cullingMask & ~(1 << 18);
        Camera.main.cullingMask = Camera.main.cullingMask & ~(1 << 20);

        if (objectsToHide != null)
        {
            for (int i = 0; i < objectsToHide.Length; i++)
            {
                // Null entries are skipped, as the found handler skips them.
                if (objectsToHide[i] != null)
                {
                    objectsToHide[i].SetActive(false);
                }
            }
        }
        if (trackingLostSound != null)
        {
            AudioManager.ins.GetComponent<AudioSource>().PlayOneShot(trackingLostSound);
        }
    }

}
