/*
 * Scene-wide UI hub reached through the static instance. It holds the panel references, toggles
 * one panel at a time from panels, and keeps a registry pairing each registered button with its
 * owning panel so buttons are enabled or disabled by the panel that owns them. It also switches
 * the loading screen against the main panels and plays AnimationCurve-driven transform animations
 * as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DigUIManager : MonoBehaviour
{
    #region Data Members

    /// <summary>
    /// Set by the first Awake; any later instance destroys its whole GameObject.
    /// </summary>
    public static DigUIManager instance;
    /// <summary>
    /// TogglePanel ignores panels not listed here.
    /// </summary>
    public List<GazeUIPanel> panels = new List<GazeUIPanel>();

    // GUI Panels

    public UserToolbarPanel toolboxPanel;
    public ToolbarPanel toolbarPanel;
    public WorldOptionsPanel worldOptionsPanel;
    public NewWorldPanel newWorldPanel;
    public SaveWorldPanel saveWorldPanel;
    public LoadWorldPanel loadWorldPanel;
    public SettingsPanel settingsPanel;
    public ShareWorldPanel shareWorldPanel;
    public BrowseWorldPanel browseWorldPanel;

    // Page Elements
    public GameObject loadingScreen;
    public GameObject mainSideMenu;
    public GameObject mainGUIPanels;

    public Transform highlightCube;

    #endregion

    #region UI State Handling

    [System.Serializable]
    public class PanelData
    {
        public BasicSpriteButton button;
        public GazeUIPanel parentPanel;
    }

    /// <summary>
    /// Filled by RegisterPanel; registering the same panel twice adds duplicate entries, and
    /// lookups use the first match.
    /// </summary>
    [SerializeField]
    public List<PanelData> buttonList = new List<PanelData>();

    #endregion

    #region Initialization

    private void Awake() {
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            DestroyImmediate(this.gameObject);
        }
    }

    #endregion

    #region UI Elements

    /// <summary>
    /// Example: with A open, toggling B turns A and every other listed panel off, then B on;
    /// toggling B again turns it off and leaves none open. A panel outside the list is ignored.
    /// </summary>
    public void TogglePanel(GazeUIPanel panelToSwapTo) {
        if (panels.Contains(panelToSwapTo)) {
            if (!panelToSwapTo.isActive) {
                for(int i = 0; i < panels.Count; i++) {
                    if(panelToSwapTo != panels[i]) {
                        panels[i].TurnOff();
                    }
                }
                panels.Find(x => x == panelToSwapTo).TurnOn();
            } else {
                panels.Find(x => x == panelToSwapTo).TurnOff();
            }
        }
    }
    
    /// <summary>
    /// Chooses by the loading screen's activeInHierarchy, so a screen hidden only by an inactive
    /// parent counts as off and is turned on again.
    /// </summary>
    public void ToggleLoadingScreen() {
        if (!loadingScreen.activeInHierarchy) {
            TurnOnLoadingScreen();
        } else {
            TurnOffLoadingScreen();
        }
    }

    public void TurnOffLoadingScreen() {
        loadingScreen.SetActive(false);
        mainGUIPanels.SetActive(true);
    }

    public void TurnOnLoadingScreen() {
        loadingScreen.SetActive(true);
        mainGUIPanels.SetActive(false);
    }

    public void DisableSaveLoad() {
        worldOptionsPanel.DisableSaveLoad();
    }

    public void EnableSaveLoad() {
        worldOptionsPanel.EnableSaveLoad();
    }

    public void ShowScreenshotHelper() {
        mainGUIPanels.SetActive(false);
        saveWorldPanel.ShowSnapshotHelper();
    }

    public void SaveWorld() {
        WorldSavingUtility.instance.SaveWorld();
    }

    /// <summary>
    /// Must run for a panel before its buttons can be toggled through EnableButton or
    /// DisableButton.
    /// </summary>
    public void RegisterPanel(GazeUIPanel panel) {
        for(int i = 0; i < panel.buttonList.Count; i++) {
            PanelData data = new PanelData();
            data.button = panel.buttonList[i];
            data.parentPanel = panel;
            buttonList.Add(data);
        }
    }

    /// <summary>
    /// Buttons never registered are silently ignored; the enable is delegated to the parent panel's
    /// EnableBlock.
    /// </summary>
    public void EnableButton(BasicSpriteButton button) {
        PanelData data = buttonList.Find(x => x.button == button);
        if(data != null) {
            data.parentPanel.EnableBlock(data.button);
        }
    }

    public void DisableButton(BasicSpriteButton button) {
        PanelData data = buttonList.Find(x => x.button == button);
        if (data != null) {
            data.parentPanel.DisableBlock(data.button);
        }
    }

    public void EnableAllButtons() {
        for(int i = 0; i < buttonList.Count; i ++) {
            EnableButton(buttonList[i].button);
        }
    }

    public void DisableAllButtons() {
        Debug.Log("Disabling!");
        for (int i = 0; i < buttonList.Count; i++) {
            Debug.Log("Disabling! + buttonlist: " + i);
            DisableButton(buttonList[i].button);
        }
    }

    /// <summary>
    /// Has the same effect as EnableAllButtons, with logging per entry.
    /// </summary>
    public void ResetButtons() {
        Debug.Log("Enabling!");
        for (int i = 0; i < buttonList.Count; i++) {
            Debug.Log("Enabling! + buttonlist: " + i);
            EnableButton(buttonList[i].button);
        }
    }

    /// <summary>
    /// Both HideAllGUI and ShowMainGUI hide the snapshot helper; they differ only in the main
    /// panels' state.
    /// </summary>
    public void HideAllGUI() {
        mainGUIPanels.SetActive(false);
        saveWorldPanel.HideSnapshotHelper();
    }

    public void ShowMainGUI() {
        mainGUIPanels.SetActive(true);
        saveWorldPanel.HideSnapshotHelper();
    }

    public void HideToolbar() {
        mainSideMenu.SetActive(false);
    }

    public void ShowToolbar() {
        mainSideMenu.SetActive(true);
    }

    #endregion

    #region Animations

    /// <summary>
    /// Runs until elapsed time reaches the time of the curve's last key, which must exist; each
    /// frame sets one local-position axis, or all three scale axes, to the curve value. Example:
    /// keys at 0 and 0.4 with Scale run about 0.4 s; a curve whose last key is at time 0 applies
    /// nothing.
    /// </summary>
    public IEnumerator EvaluateCurves(AnimationData animationData, Transform arg) {
        float duration = animationData.curve[animationData.curve.length - 1].time;
        float elapsedTime = 0;

        while (elapsedTime < duration) {
            float adjustment = animationData.curve.Evaluate(elapsedTime);

            switch (animationData.transformSet) {
                case TransformSet.XTransform:
                    Vector3 newPos = new Vector3(adjustment, arg.localPosition.y, arg.localPosition.z);
                    arg.localPosition = newPos;
                    break;
                case TransformSet.YTransform:
                    newPos = new Vector3(arg.localPosition.x, adjustment, arg.localPosition.z);
                    arg.localPosition = newPos;
                    break;
                case TransformSet.ZTransform:
                    newPos = new Vector3(arg.localPosition.x, arg.localPosition.y, adjustment);
                    arg.localPosition = newPos;
                    break;
                case TransformSet.Scale:
                    Vector3 newScale = new Vector3(adjustment, adjustment, adjustment);
                    arg.localScale = newScale;
                    break;
            }

            // Time is advanced only after the frame ends, so the first evaluation is at time 0.
            yield return new WaitForEndOfFrame();
            elapsedTime += Time.deltaTime;
        }
    }

    #endregion
}
