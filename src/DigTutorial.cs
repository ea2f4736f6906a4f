/*
 * Runs a fixed, step-by-step build tutorial as one coroutine. Each Begin method shows an
 * instruction canvas, enables the control the step needs and subscribes a handler; the handler
 * hides the canvas, disables that control again, unsubscribes itself so it runs once, and sets a
 * flag that StartTutorial polls with WaitUntil before a short pause and the next step. Start also
 * hooks the view-mode swap so every TextReplacer shows the wording for the current mode.
 */
using System.Collections;
using System.Collections.Generic;
using MergeCube;
using UnityEngine;
using UnityEngine.UI;

public class DigTutorial : MonoBehaviour
{
    #region Tutorial State Fields

    [SerializeField]
    public List<TextReplacer> textReplacements = new List<TextReplacer>();

    /// <summary>
    /// Pairs one Text with two strings; true selects primaryText and false secondaryText,
    /// overwriting whatever the Text held.
    /// </summary>
    [System.Serializable]
    public class TextReplacer {
        public Text subject;
        public string primaryText;
        public string secondaryText;

        public void SetToPrimaryText(bool shouldUsePrimaryText) {
            if (shouldUsePrimaryText) {
                subject.text = primaryText;
            } else {
                subject.text = secondaryText;
            }
        }
    }

    /// <summary>
    /// Progress flags: each is set only by its own handler and only ever goes from false to true;
    /// StartTutorial's WaitUntil lambdas poll them every frame.
    /// </summary>
    private bool hasSpawnedFirstCube;
    private bool hasOpenedToolboxMenu;
    private bool hasChangedCubeType;
    private bool hasClosedToolboxMenu;
    private bool hasSpawnedSecondCube;
    private bool hasOpenedToolboxMenuAgain;
    private bool hasChangedInputCommand;
    private bool hasClosedToolboxMenuAgain;
    private bool hasDestroyedFirstCube;
    private bool hasReopenedMenuForSpecObj;
    private bool hasChangedTabToSpecObj;
    private bool hasSelectedSpecObj;
    private bool hasPlacedSpecObj;
    private bool hasFinishedTutorial;

    #endregion

    #region UI Button Components

    /// <summary>
    /// Toolbox and input switch are toggled through DigUIManager's registry; the two tabs are
    /// disabled directly at start, and itemsTab is later toggled through the registry.
    /// </summary>
    public BasicSpriteButton toolbox;
    public BasicSpriteButton itemsTab;
    public BasicSpriteButton blocksTab;
    public BasicSpriteButton inputSwitchButton;

    #endregion

    #region Canvases

    public float initialDelay;

    public Canvas welcomeInstruction;
    public Canvas toolboxOpenInstruction;
    public Canvas blockSwitchInstruction;
    public Canvas closeToolboxInstruction;
    public Canvas secondCubeInstruction;
    public Canvas reopenToolboxInstruction;
    public Canvas inputSwitchInstruction;
    public Canvas closeToolboxAgainInstruction;
    public Canvas destroyBlockInstruction;
    public Canvas reopenMenuForSpecObjInstruction;
    public Canvas changeTabToSpecObjInstruction;
    public Canvas selectSpecObjInstruction;
    public Canvas placeSpecObjInstruction;
    public Canvas tutorialCompleteInstruction;

    #endregion

    void Start() {
        // Later mode changes re-run HandleViewSwap with the flag the SDK passes.
        MergeCubeSDK.instance.OnViewModeSwap += HandleViewSwap;

        // AR mode is not VR, so it passes false, which selects secondaryText. Every other mode
        // selects primaryText.
        if(MergeCubeSDK.instance.viewMode == MergeCubeSDK.ViewMode.AR) {
            HandleViewSwap(false);
        } else {
            HandleViewSwap(true);
        }
    }

    /// <summary>
    /// Applies the same choice to every entry in textReplacements; an empty list leaves all text
    /// unchanged.
    /// </summary>
    private void HandleViewSwap(bool swappedToVR) {
        if (swappedToVR) {
            for(int i = 0; i < textReplacements.Count; i++) {
                textReplacements[i].SetToPrimaryText(true);
            }
        } else {
            for (int i = 0; i < textReplacements.Count; i++) {
                textReplacements[i].SetToPrimaryText(false);
            }
        }
    }

    /// <summary>
    /// Must be run as a coroutine. It disables every registered button and both tabs first, so the
    /// usable controls are those each step turns on; the steps then run in a fixed order, each
    /// waiting for its flag.
    /// </summary>
    public IEnumerator StartTutorial(Callback OnTutorialComplete) {
        Debug.Log("Starting dig tutorial");

        DigUIManager.instance.DisableAllButtons();
        itemsTab.DisableButton();
        blocksTab.DisableButton();

        BeginWelcomeInstruction();

        yield return new WaitUntil(() => hasSpawnedFirstCube);
        // WaitUntil is checked once per frame, so each step advances no earlier than the frame
        // after its flag is set.
        yield return new WaitForSeconds(2);

        BeginToolboxOpenInstruction();
        yield return new WaitUntil(() => hasOpenedToolboxMenu);
        BeginBlockSwitchInstruction();
        yield return new WaitUntil(() => hasChangedCubeType);
        yield return new WaitForSeconds(0.5f);
        BeginSecondCubeInstruction();
        yield return new WaitUntil(() => hasSpawnedSecondCube);
        yield return new WaitForSeconds(2);

        BeginInputSwitchInstruction();
        yield return new WaitUntil(() => hasChangedInputCommand);
        yield return new WaitForSeconds(0.5f);

        BeginDestroyBlockInstruction();
        yield return new WaitUntil(() => hasDestroyedFirstCube);
        yield return new WaitForSeconds(2);

        BeginReopenMenuSpecObjInstruction();
        yield return new WaitUntil(() => hasReopenedMenuForSpecObj);
        yield return new WaitForSeconds(0.5f);

        BeginChangeTabForSpecObjInstruction();
        yield return new WaitUntil(() => hasChangedTabToSpecObj);
        yield return new WaitForSeconds(0.5f);

        BeginSelectSpecObjInstruction();
        yield return new WaitUntil(() => hasSelectedSpecObj);
        yield return new WaitForSeconds(1f);

        BeginPlaceSpecObjInstruction();
        yield return new WaitUntil(() => hasPlacedSpecObj);
        yield return new WaitForSeconds(2f);

        BeginTutorialCompleteInstruction();
        yield return new WaitUntil(() => hasFinishedTutorial);

        // Reverses the restrictions built up by the steps, since handlers left the registered
        // buttons and blocks 6 and 14 disabled.
        DigUIManager.instance.EnableAllButtons();
        DigUIManager.instance.EnableButton(inputSwitchButton);
        DigUIManager.instance.toolbarPanel.EnableAllBlocks();
        DigUIManager.instance.toolbarPanel.ActivatePanel(0);
        CubeGenerator.ins.SetCubeType(7);

        if (OnTutorialComplete != null) {
            OnTutorialComplete.Invoke();
        }
    }
    
    private void BeginWelcomeInstruction() {
        welcomeInstruction.gameObject.SetActive(true);
        // Any build counts, whatever cube type is reported; the handler removes itself so later
        // builds do not touch the flag or canvas.
        DigDictator.instance.digInputController.OnBuildCube += HandleFirstBlockPlacement;
    }

    private void HandleFirstBlockPlacement(int blockID) {
        welcomeInstruction.gameObject.SetActive(false);
        DigDictator.instance.digInputController.OnBuildCube -= HandleFirstBlockPlacement;
        hasSpawnedFirstCube = true;
    }

    private void BeginToolboxOpenInstruction() {

        toolboxOpenInstruction.gameObject.SetActive(true);
        DigUIManager.instance.EnableButton(toolbox);
        DigUIManager.instance.toolbarPanel.OnPanelActivate += HandleToolbarActivate;
    }

    /// <summary>
    /// Leaves block 6 as the only enabled toolbar block and disables the input switch, so the next
    /// step can be completed from that block alone; the subscription is removed so later panel
    /// openings pass through.
    /// </summary>
    private void HandleToolbarActivate(GazeUIPanel panel) {
        toolboxOpenInstruction.gameObject.SetActive(false);
        DigUIManager.instance.DisableButton(toolbox);
        DigUIManager.instance.toolbarPanel.DisableAllBlocks();
        DigUIManager.instance.DisableButton(inputSwitchButton);
        DigUIManager.instance.toolbarPanel.EnableBlock(6);

        DigUIManager.instance.toolbarPanel.OnPanelActivate -= HandleToolbarActivate;

        hasOpenedToolboxMenu = true;
    }

    private void BeginBlockSwitchInstruction() {
        blockSwitchInstruction.gameObject.SetActive(true);
        CubeGenerator.ins.OnBlockTypeSwitch += HandleBlockSwitch;
    }

    /// <summary>
    /// Any block ID completes the step; block 6 is disabled again, so no toolbar block is enabled
    /// until a later step enables block 14.
    /// </summary>
    private void HandleBlockSwitch(int blockID) {
        blockSwitchInstruction.gameObject.SetActive(false);
        DigUIManager.instance.toolbarPanel.DisableBlock(6);
        CubeGenerator.ins.OnBlockTypeSwitch -= HandleBlockSwitch;
        hasChangedCubeType = true;
    }

    /// <summary>
    /// Pairs with HandleToolboxClosed through the panel's deactivate event; the toolbox button is
    /// enabled only while waiting.
    /// </summary>
    private void BeginCloseToolboxInstruction() {
        closeToolboxInstruction.gameObject.SetActive(true);
        DigUIManager.instance.EnableButton(toolbox);
        DigUIManager.instance.toolbarPanel.OnPanelDeactivate += HandleToolboxClosed;
    }

    private void HandleToolboxClosed(GazeUIPanel panel) {
        closeToolboxInstruction.gameObject.SetActive(false);
        DigUIManager.instance.DisableButton(toolbox);
        DigUIManager.instance.toolbarPanel.OnPanelDeactivate -= HandleToolboxClosed;
        hasClosedToolboxMenu = true;
    }

    private void BeginSecondCubeInstruction() {
        secondCubeInstruction.gameObject.SetActive(true);
        // Subscribed only after the first step's handler has removed itself, so this counts a
        // build made after the first.
        DigDictator.instance.digInputController.OnBuildCube += HandleSecondBlockPlacement;
    }

    private void HandleSecondBlockPlacement(int blockID) {
        secondCubeInstruction.gameObject.SetActive(false);
        DigDictator.instance.digInputController.OnBuildCube -= HandleSecondBlockPlacement;
        hasSpawnedSecondCube = true;
    }

    /// <summary>
    /// Same pattern as the first toolbox step but through HandleToolbarSecondActivate, which leaves
    /// the block list as it is.
    /// </summary>
    private void BeginReopenToolboxInstruction() {

        reopenToolboxInstruction.gameObject.SetActive(true);
        DigUIManager.instance.EnableButton(toolbox);
        DigUIManager.instance.toolbarPanel.OnPanelActivate += HandleToolbarSecondActivate;
    }

    private void HandleToolbarSecondActivate(GazeUIPanel panel) {
        reopenToolboxInstruction.gameObject.SetActive(false);
        DigUIManager.instance.DisableButton(toolbox);

        DigUIManager.instance.toolbarPanel.OnPanelActivate -= HandleToolbarSecondActivate;
        hasOpenedToolboxMenuAgain = true;
    }

    private void BeginInputSwitchInstruction() {
        inputSwitchInstruction.gameObject.SetActive(true);
        DigUIManager.instance.EnableButton(inputSwitchButton);
        // OnCommandSwitch is raised by both SetInputCommand and SwapInputCommand, so either path
        // completes the step.
        DigDictator.instance.digInputController.OnCommandSwitch += HandleInputSwitch;
    }

    private void HandleInputSwitch(InputCommand currentCommand) {
        inputSwitchInstruction.gameObject.SetActive(false);
        DigUIManager.instance.DisableButton(inputSwitchButton);
        DigDictator.instance.digInputController.OnCommandSwitch -= HandleInputSwitch;
        hasChangedInputCommand = true;
    }

    /// <summary>
    /// Mirrors BeginCloseToolboxInstruction with its own canvas, handler and flag.
    /// </summary>
    private void BeginCloseToolboxAgainInstruction() {
        closeToolboxAgainInstruction.gameObject.SetActive(true);
        DigUIManager.instance.EnableButton(toolbox);
        DigUIManager.instance.toolbarPanel.OnPanelDeactivate += HandleToolboxClosedAgain;
    }

    private void HandleToolboxClosedAgain(GazeUIPanel panel) {
        closeToolboxAgainInstruction.gameObject.SetActive(false);
        DigUIManager.instance.DisableButton(toolbox);
        DigUIManager.instance.toolbarPanel.OnPanelDeactivate -= HandleToolboxClosedAgain;
        hasClosedToolboxMenuAgain = true;
    }

    private void BeginDestroyBlockInstruction() {
        destroyBlockInstruction.gameObject.SetActive(true);
        // DigInputControl raises OnDestroyCube before calling Die, for taps as well as held
        // repeats, so one tap completes this step.
        DigDictator.instance.digInputController.OnDestroyCube += HandleBlockDestroyed;
    }

    private void HandleBlockDestroyed(int blockID) {
        destroyBlockInstruction.gameObject.SetActive(false);
        DigDictator.instance.digInputController.OnDestroyCube -= HandleBlockDestroyed;
        hasDestroyedFirstCube = true;
    }

    private void BeginReopenMenuSpecObjInstruction() {
        // The toolbox button was disabled by the previous toolbox handler, so it is enabled again
        // here.
        DigUIManager.instance.EnableButton(toolbox);
        reopenMenuForSpecObjInstruction.gameObject.SetActive(true);
        DigUIManager.instance.toolbarPanel.OnPanelActivate += HandleMenuReopenedForSpecObj;
    }

    private void HandleMenuReopenedForSpecObj(GazeUIPanel panel) {
        DigUIManager.instance.DisableButton(toolbox);
        reopenMenuForSpecObjInstruction.gameObject.SetActive(false);
        DigUIManager.instance.toolbarPanel.OnPanelActivate -= HandleMenuReopenedForSpecObj;
        hasReopenedMenuForSpecObj = true;
    }

    private void BeginChangeTabForSpecObjInstruction() {
        // The toolbox panel's first child is hidden while the tab step runs and shown again by the
        // handler; the panel needs at least one child or GetChild throws.
        DigUIManager.instance.toolboxPanel.transform.GetChild(0).gameObject.SetActive(false);
        DigUIManager.instance.EnableButton(itemsTab);
        changeTabToSpecObjInstruction.gameObject.SetActive(true);
        DigUIManager.instance.toolbarPanel.OnTabChange += HandleChangeTabForSpecObj;
    }

    /// <summary>
    /// Any tab change completes the step; panelType is not checked.
    /// </summary>
    private void HandleChangeTabForSpecObj(ToolbarPanel.PanelType panelType) {
        DigUIManager.instance.toolboxPanel.transform.GetChild(0).gameObject.SetActive(true);
        DigUIManager.instance.DisableButton(itemsTab);
        changeTabToSpecObjInstruction.gameObject.SetActive(false);
        DigUIManager.instance.toolbarPanel.OnTabChange -= HandleChangeTabForSpecObj;
        hasChangedTabToSpecObj = true;
    }

    private void BeginSelectSpecObjInstruction() {
        // Block 14 is the only enabled block during this step; any reported block switch completes
        // it, after which 14 is disabled again.
        DigUIManager.instance.toolbarPanel.EnableBlock(14);
        selectSpecObjInstruction.gameObject.SetActive(true);
        CubeGenerator.ins.OnBlockTypeSwitch += HandleSelectSpecObj;
    }

    private void HandleSelectSpecObj(int blockID) {
        DigUIManager.instance.toolbarPanel.DisableBlock(14);
        selectSpecObjInstruction.gameObject.SetActive(false);
        CubeGenerator.ins.OnBlockTypeSwitch -= HandleSelectSpecObj;
        hasSelectedSpecObj = true;
    }

    private void BeginPlaceSpecObjInstruction() {
        placeSpecObjInstruction.gameObject.SetActive(true);
        DigDictator.instance.digInputController.OnBuildCube += HandlePlaceSpecObj;
    }

    /// <summary>
    /// Fires on any OnBuildCube event, which the input controller raises only when it builds.
    /// </summary>
    private void HandlePlaceSpecObj(int blockID) {
        placeSpecObjInstruction.gameObject.SetActive(false);
        DigDictator.instance.digInputController.OnBuildCube -= HandlePlaceSpecObj;
        hasPlacedSpecObj = true;
    }

    private void BeginTutorialCompleteInstruction() {
        tutorialCompleteInstruction.gameObject.SetActive(true);
        // Controls are disabled through DigDictator while the message shows; the next input-up
        // from its gaze caster closes the message and re-enables them.
        DigDictator.instance.DisableGameControls();

        DigDictator.instance.gazeCaster.OnGaze_InputUp += HandleMessageClose;
    }

    private void HandleMessageClose() {
        tutorialCompleteInstruction.gameObject.SetActive(false);
        DigDictator.instance.EnableGameControls();
        DigDictator.instance.gazeCaster.OnGaze_InputUp -= HandleMessageClose;
        // Setting this flag lets StartTutorial restore the UI and invoke the completion callback.
        hasFinishedTutorial = true;
    }


}
