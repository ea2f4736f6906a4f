// The interface: toolbar, settings, gaze sprite buttons and toggles, the UI manager, and the scripts the scene doesn't hold.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each fact starts a scene with Start, drives it through Do commands and gaze calls, then asserts
/// on the UI state that results. The helpers below build probe buttons, sprite sets and loose
/// objects for the scripts under check.
/// </summary>
public class UiTests : GameTest
{
    /// <summary>
    /// A one-entry block list, enough for facts that only touch the interface; Full() supplies the
    /// whole world where blocks matter.
    /// </summary>
    static readonly List<MiniCubeInfoStruct> OneBlock = new List<MiniCubeInfoStruct> { Info(3, 6, 6, 0) };

    [Fact]
    public void ToolbarHasAButtonATypeAndPicksTabsAndHovers()
    {
        Start(Full());
        Do("press Toolbox");
        Assert.True(game.scene.ui.toolbarPanel.isActive);
        Assert.True(Shown("BlocksPage"));
        // GetComponentsInChildren(true) includes inactive children, so hidden pages still count.
        // Range(0, 12) expects Block0 to Block11 in order, and Range(12, 4) expects Item12 to
        // Item15, so item names continue the block numbering.
        Assert.Equal(Enumerable.Range(0, 12).Select(i => "Block" + i), UI("BlocksPage").GetComponentsInChildren<BlockSelectionButton>(true).Select(b => b.name));
        Assert.Equal(Enumerable.Range(12, 4).Select(i => "Item" + i), UI("ItemsPage").GetComponentsInChildren<BlockSelectionButton>(true).Select(b => b.name));

        // InputSwitch first moves the command off build, so the BUILD check below shows that
        // picking a block puts the command back to build.
        Do("press InputSwitch", "press Block5");
        Assert.Equal(5, CubeGenerator.ins.GetCurrentCubeType());
        Assert.Equal(InputCommand.BUILD, game.scene.dictator.digInputController.currentCommand);
        Assert.True(Shown("SelectionLabel"));
        Assert.Equal("Block5", UI<Text>("SelectionLabel").text);

        // Aim returns whether the gaze landed. The hover label names the hovered button (Block4),
        // not the current selection (Block5).
        Assert.True(game.scene.gaze.Aim(UI<BlockSelectionButton>("Block4")));
        Assert.True(Shown("HoverLabel"));
        Assert.Equal("Block4", UI<Text>("HoverLabel").text);
        game.scene.gaze.AimAway();
        Assert.False(Shown("HoverHighlight"));

        // Do returns a message instead of throwing when the gaze can't land, and the selection
        // stays at 5.
        game.scene.ui.toolbarPanel.DisableBlock(2);
        Assert.Equal("Block2 can't be pressed: the gaze can't land on it", Do("press Block2"));
        Assert.Equal(5, CubeGenerator.ins.GetCurrentCubeType());

        // The tabs show their pages one at a time. Item13 sets cube type 13, the same numbering
        // the block buttons use.
        Do("press ItemsTab");
        Assert.True(Shown("ItemsPage"));
        Assert.False(Shown("BlocksPage"));
        Do("press Item13");
        Assert.Equal(13, CubeGenerator.ins.GetCurrentCubeType());
        Do("press BlocksTab");
        Assert.True(Shown("BlocksPage"));
        Assert.False(Shown("ItemsPage"));

        // The selection follows the type, whoever sets it, as the tutorial's end sets 7.
        CubeGenerator.ins.SetCubeType(7);
        // SetCubeType(7) is called directly, with no button press, yet the label still follows.
        Assert.Equal("Block7", UI<Text>("SelectionLabel").text);
    }

    [Fact]
    public void SettingsVolumeTorchAndRecording()
    {
        Start(OneBlock);
        Do("press Settings");
        // Volume starts at 100 and is capped there: VolumeUp leaves it at 100. Each VolumeDown
        // takes off 10, so two presses give 80, or 0.8 on the audio side, checked to 3 decimals.
        // Ten more presses would reach -20 but stop at 0.
        Assert.Equal("100", UI<Text>("Volume").text);
        Do("press VolumeUp");
        Assert.Equal("100", UI<Text>("Volume").text);
        Do("press VolumeDown", "press VolumeDown");
        Assert.Equal("80", UI<Text>("Volume").text);
        Assert.Equal(0.8f, AudioManager.ins.GetVolume(), 3);
        for (int i = 0; i < 10; i++) Do("press VolumeDown");
        Assert.Equal("0", UI<Text>("Volume").text);

        // The flashlight press also closes settings, so settings must be reopened before the
        // second press can switch the light off.
        Do("press Flashlight");
        Assert.True(game.scene.sdk.isFlashLightOn);
        Assert.False(game.scene.ui.settingsPanel.isActive);
        Do("press Settings", "press Flashlight");
        Assert.False(game.scene.sdk.isFlashLightOn);

        // Recording closes settings and shows the overlay in fullscreen. Stopping it leaves the
        // loading screen off and the world cube on.
        Do("press Settings", "press Record");
        Assert.True(game.scene.recorder.isRecording);
        Assert.True(Shown("RecordingOverlay"));
        Assert.True(Shown("FullscreenView"));
        Assert.False(game.scene.ui.settingsPanel.isActive);
        Do("press StopRecording");
        Assert.False(game.scene.recorder.isRecording);
        Assert.False(Shown("RecordingOverlay"));
        Assert.False(game.scene.ui.loadingScreen.activeSelf);
        Assert.True(game.scene.dictator.worldCube.activeSelf);

        // Recording ends without a stop press: it is still running at 29 seconds and over by 30.5.
        Do("press Settings", "press Record", "wait 29");
        Assert.True(game.scene.recorder.isRecording);
        Do("wait 1.5");
        Assert.False(game.scene.recorder.isRecording);
        Assert.False(Shown("RecordingOverlay"));
    }

    static SpriteSet Set(string name)
    {
        // Each state gets its own sprite name (prefix plus state) and its own colour, so Looks can
        // tell which state was applied. For example, Set("A") in hover gives "AHover" and blue.
        return new SpriteSet
        {
            defaultState = new Sprite(name + "Default"), hoverState = new Sprite(name + "Hover"),
            downState = new Sprite(name + "Down"), disabledState = new Sprite(name + "Disabled"),
            defaultColor = Color.white, hoverColor = Color.blue, downColor = Color.green, disabledColor = Color.gray
        };
    }

    /// <summary>A button as the scene makes them (image, collider), not yet started.</summary>
    T NewButton<T>() where T : BasicSpriteButton
    {
        var go = new GameObject("Probe");
        go.transform.SetParent(game.scene.uiRoot.transform, false);
        go.AddComponent<Image>();
        go.AddComponent<BoxCollider>();
        // The component is returned before any engine step, so the caller can assign sprite sets
        // before the button first runs; Engine.Step then gives it its starting look.
        return go.AddComponent<T>();
    }

    static void Looks(BasicSpriteButton button, string sprite, Color color)
    {
        Image image = button.GetComponent<Image>();
        Assert.Equal(sprite, image.sprite.name);
        // The failure message names the expected sprite and the colour actually found.
        Assert.True(image.color == color, sprite + ": " + image.color);
    }

    [Fact]
    public void GazeSpriteButtonsAndTogglesShowHoverPressAndDisabledLooks()
    {
        Start(OneBlock);
        GazeCaster gaze = game.scene.gaze;
        var button = NewButton<GazeSpriteButton>();
        button.sprite = Set("A");
        int pressed = 0;
        button.OnGazeInput.AddListener(() => pressed++);
        // Until this step the image has no default look yet.
        Engine.Step();
        Looks(button, "ADefault", Color.white);
        Assert.True(gaze.Aim(button));
        Looks(button, "AHover", Color.blue);
        gaze.Press();
        Looks(button, "ADown", Color.green);
        // Press shows the down look and fires the listener once. Release returns to hover, not
        // default, because the gaze is still on the button.
        Assert.Equal(1, pressed);
        gaze.Release();
        Looks(button, "AHover", Color.blue);
        gaze.AimAway();
        Looks(button, "ADefault", Color.white);
        button.DisableButton();
        Looks(button, "ADisabled", Color.gray);
        // A disabled button refuses the gaze, and even a direct OnGazeTrigger call leaves the
        // count at 1.
        Assert.False(gaze.Aim(button));
        button.OnGazeTrigger();
        Assert.Equal(1, pressed);
        button.EnableButton();
        Looks(button, "ADefault", Color.white);

        var toggle = NewButton<GazeToggleSprite>();
        toggle.onSpriteSet = Set("On");
        toggle.offSpriteSet = Set("Off");
        Engine.Step();
        // The toggle starts off, so the off set is used.
        Looks(toggle, "OffDefault", Color.white);
        gaze.Aim(toggle);
        Looks(toggle, "OffHover", Color.blue);
        // The press flips the toggle on, and the down look already comes from the on set.
        gaze.Press();
        Assert.True(toggle.isOn);
        Looks(toggle, "OnDown", Color.green);
        gaze.Release();
        Looks(toggle, "OnHover", Color.blue);
        gaze.AimAway();
        Looks(toggle, "OnDefault", Color.white);
        // SetSpriteVisuals(false) switches to the off set's default look. Disabling then uses the
        // off set's disabled sprite.
        toggle.SetSpriteVisuals(false);
        Looks(toggle, "OffDefault", Color.white);
        toggle.DisableButton();
        Looks(toggle, "OffDisabled", Color.gray);
    }

    [Fact]
    public void UIManagerTogglesPanelsTheLoadingScreenAndRegisteredButtons()
    {
        Start(OneBlock);
        DigUIManager ui = game.scene.ui;
        // Opening a panel also activates its first child. Opening a second panel closes the first,
        // so only one is open at a time. Toggling the open panel closes it, which leaves none
        // active.
        ui.TogglePanel(ui.settingsPanel);
        Assert.True(ui.settingsPanel.isActive);
        Assert.True(ui.settingsPanel.transform.GetChild(0).gameObject.activeSelf);
        ui.TogglePanel(ui.toolbarPanel);
        Assert.True(ui.toolbarPanel.isActive);
        Assert.False(ui.settingsPanel.isActive);
        Assert.False(ui.settingsPanel.transform.GetChild(0).gameObject.activeSelf);
        ui.TogglePanel(ui.toolbarPanel);
        Assert.DoesNotContain(ui.panels, p => p.isActive);

        // A panel outside the list is left alone.
        var stray = new GameObject("Stray");
        // The stray panel is built inactive with an inactive child before the component is added,
        // so it starts closed. Because it isn't in the manager's list, TogglePanel leaves it
        // closed.
        stray.SetActive(false);
        new GameObject("Content").transform.SetParent(stray.transform, false);
        stray.transform.GetChild(0).gameObject.SetActive(false);
        GazeUIPanel strayPanel = stray.AddComponent<GazeUIPanel>();
        stray.SetActive(true);
        ui.TogglePanel(strayPanel);
        Assert.False(strayPanel.isActive);
        Assert.False(stray.transform.GetChild(0).gameObject.activeSelf);

        // The loading screen and the main GUI panels always swap: while one is on, the other is
        // off.
        ui.ToggleLoadingScreen();
        Assert.True(ui.loadingScreen.activeSelf);
        Assert.False(ui.mainGUIPanels.activeSelf);
        ui.ToggleLoadingScreen();
        Assert.False(ui.loadingScreen.activeSelf);
        Assert.True(ui.mainGUIPanels.activeSelf);

        BasicSpriteButton toolbox = ui.toolboxPanel.toolboxButton;
        ui.DisableButton(toolbox);
        Assert.True(toolbox.isDisabled);
        Assert.Contains("can't be pressed", Do("press Toolbox"));
        ui.EnableButton(toolbox);
        Assert.False(toolbox.isDisabled);
        Do("press Toolbox");
        Assert.True(ui.toolbarPanel.isActive);
        // DisableAllButtons reaches buttons on several panels (toolbox, world options confirm,
        // settings volume). EnableAllButtons and ResetButtons each bring all three back.
        ui.DisableAllButtons();
        Assert.True(Disabled("Toolbox") && Disabled("ConfirmNew") && Disabled("VolumeUp"));
        ui.EnableAllButtons();
        Assert.False(Disabled("Toolbox") || Disabled("ConfirmNew") || Disabled("VolumeUp"));
        ui.DisableAllButtons();
        ui.ResetButtons();
        Assert.False(Disabled("Toolbox") || Disabled("ConfirmNew") || Disabled("VolumeUp"));

        var unregistered = NewButton<GazeSpriteButton>();
        var offByDefault = NewButton<GazeSpriteButton>();
        offByDefault.isDisabled = true;
        Engine.Step();
        // This probe isn't held by the manager, so the manager's DisableButton leaves it enabled.
        ui.DisableButton(unregistered);
        Assert.False(unregistered.isDisabled);

        // A panel's reset puts each button back to its authored state.
        unregistered.DisableButton();
        // Each probe is first moved away from its authored state so the reset can be seen to undo
        // it. The stray panel performs the reset even though neither probe is its child.
        offByDefault.EnableButton();
        strayPanel.ResetButtonState(unregistered);
        strayPanel.ResetButtonState(offByDefault);
        Assert.False(unregistered.isDisabled);
        Assert.True(offByDefault.isDisabled);
    }

    GameObject New(string name, bool active = true)
    {
        // Objects hang under the scene root. Passing active: false lets fields be set before the
        // object first activates.
        var go = new GameObject(name);
        go.transform.SetParent(game.scene.root.transform, false);
        go.SetActive(active);
        return go;
    }

    [Fact]
    public void ColourSpriteAndPlatformScriptsWork()
    {
        Start(OneBlock);
        Button source = New("Source").AddComponent<Button>();
        source.colors = new ColorBlock { normalColor = Color.red, disabledColor = Color.gray };
        // MatchColor copies the source button's normal colour while it is interactable and its
        // disabled colour once it isn't.
        MatchColor match = New("Match").AddComponent<MatchColor>();
        match.refObj = source;
        match.setObj = match.gameObject.AddComponent<Image>();
        ToggleSprite toggle = New("Toggle").AddComponent<ToggleSprite>();
        toggle.onSprite = new Sprite("On");
        toggle.offSprite = new Sprite("Off");
        // Permissions starts inactive, so its text arrays are in place when it activates. After
        // one step, the platform check has run.
        GameObject permissions = New("Permissions", false);
        PermissionsTextControl control = permissions.AddComponent<PermissionsTextControl>();
        control.androidText = new[] { New("AndroidText") };
        control.iosText = new[] { New("IosText") };
        AudioManagerAccessor accessor = New("Accessor").AddComponent<AudioManagerAccessor>();
        permissions.SetActive(true);
        Engine.Step();

        match.MatchBtnColor();
        Assert.True(match.setObj.color == Color.red);
        source.interactable = false;
        match.MatchBtnColor();
        Assert.True(match.setObj.color == Color.gray);

        Image image = toggle.GetComponent<Image>();
        // Each ToggleSpriteVisuals call alternates the sprite. SetState(true) sets both isOn and
        // the on sprite.
        toggle.ToggleSpriteVisuals();
        Assert.Equal("On", image.sprite.name);
        toggle.ToggleSpriteVisuals();
        Assert.Equal("Off", image.sprite.name);
        toggle.SetState(true);
        Assert.True(toggle.isOn);
        Assert.Equal("On", image.sprite.name);

        // Not Android: the Android texts go, the iOS ones stay.
        Assert.False(control.androidText[0].activeSelf);
        Assert.True(control.iosText[0].activeSelf);

        Assert.Null(Record.Exception(() => accessor.PlayOneShot(new AudioClip("Click"))));
    }

    [Fact]
    public void CurvesPlacementTestAndKillScriptsWork()
    {
        Start(OneBlock);
        DigUIManager ui = game.scene.ui;
        Transform target = New("Target").transform;
        target.localPosition = new Vector3(0f, 2f, 3f);
        // The curve runs from 1 at time 0 to 2 at time 0.5. Two coroutines share the target: one
        // drives uniform scale, the other the x position only.
        var curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 2f));
        ui.StartCoroutine(ui.EvaluateCurves(new AnimationData { curve = curve, transformSet = TransformSet.Scale }, target));
        ui.StartCoroutine(ui.EvaluateCurves(new AnimationData { curve = curve, transformSet = TransformSet.XTransform }, target));
        Assert.True(target.localScale == Vector3.one);
        Engine.Run(0.25f);
        // At 0.25 seconds the value should be the curve at 0.25; the 0.23 to 0.27 window allows
        // for frame timing.
        Assert.InRange(target.localScale.x, curve.Evaluate(0.23f), curve.Evaluate(0.27f));
        Assert.True(target.localScale == Vector3.one * target.localScale.x);
        Assert.InRange(target.localPosition.x, curve.Evaluate(0.23f), curve.Evaluate(0.27f));
        // Only x moves; y and z keep 2 and 3.
        Assert.True(new Vector3(0f, 2f, 3f) == new Vector3(0f, target.localPosition.y, target.localPosition.z));
        // At 0.75 seconds in total, the scale sits near the last key, between 1.9 and 2. Another
        // 0.1 seconds leaves it unchanged, so evaluation has stopped.
        Engine.Run(0.5f);
        float end = target.localScale.x;
        Assert.InRange(end, 1.9f, 2f);
        Engine.Run(0.1f);
        Assert.Equal(end, target.localScale.x);

        // Key 1 turns the object toward the fake camera, standing on the reference's up.
        SpecialPlaceTest place = New("Place").AddComponent<SpecialPlaceTest>();
        place.refTp = New("Reference").transform;
        place.fakeCam = New("FakeCamera").transform;
        // The camera is mostly along +x and a little above and ahead. After key 1, the object
        // faces +x and keeps world up.
        place.fakeCam.position = new Vector3(1f, 0.2f, 0.1f);
        Engine.Step();
        Assert.True(place.transform.forward == Vector3.forward);
        Do("key 1");
        Assert.True(place.transform.forward == Vector3.right, "forward " + place.transform.forward);
        Assert.True(place.transform.up == Vector3.up);

        // OneBlock makes exactly one block. A TestKill object empties the user world on its first
        // step.
        Assert.Single(Blocks);
        New("Kill").AddComponent<TestKill>();
        Engine.Step();
        Assert.Equal(0, game.scene.userWorld.transform.childCount);
    }
}
