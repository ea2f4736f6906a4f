/*
 * Image-based toolbar entry that remembers a cube ID and, on each gaze call, first fires the
 * matching UnityEvent and then tells the shared toolbar panel, passing that ID, its own transform
 * and its object name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


[RequireComponent(typeof(Image))]
public class BlockSelectionButton : MonoBehaviour, GazeResponder {

    public UnityEvent OnGazeStart;
    public UnityEvent OnGazeEnd;
    public UnityEvent OnGazeInput;
    public UnityEvent OnGazeInputEnd;

    private int cubeSelectionID;

    /// <summary>
    /// Call before any gaze callback; the object is renamed to the sprite name, and that name is
    /// what the toolbar receives.
    /// </summary>
    public void Initialize(Sprite sprite, int cubeID) {
        GetComponent<Image>().sprite = sprite;
        gameObject.name = sprite.name;
        cubeSelectionID = cubeID;
    }

    public void OnGazeEnter() {
        OnGazeStart.Invoke();
        DigUIManager.instance.toolbarPanel.UpdateHighlightPosition(cubeSelectionID, this.transform, this.gameObject.name);
    }

    public void OnGazeExit() {
        OnGazeEnd.Invoke();
        DigUIManager.instance.toolbarPanel.HideHoverHighlight();
    }

    public void OnGazeTrigger() {
        OnGazeInput.Invoke();
        DigUIManager.instance.toolbarPanel.MakeBlockSelection(cubeSelectionID, this.transform, this.gameObject.name);
    }

    public void OnGazeTriggerEnd() {
        OnGazeInputEnd.Invoke();
    }

    public void DisableButton() {
        GetComponent<Collider>().enabled = false;
    }

    public void EnableButton() {
        GetComponent<Collider>().enabled = true;
    }
}
