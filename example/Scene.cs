// Builds in code the scene that Unity would load: the game's own classes and the stand-ins, wired as the
// inspector would wire them. Art is blank placeholders.
using System.Collections.Generic;
using MergeCube;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// root holds everything that is built. uiRoot is the tree that Program prints and presses.
    /// userWorld becomes the generator's userWorldRoot, and pets is the parent of the pet spawns.
    /// </summary>
    public GameObject root, uiRoot, userWorld, pets;
    public Camera camera;
    public GazeCaster gaze;
    public MergeMultiTarget tracking;
    public KeyboardManager keyboard;
    public MergeCubeSDK sdk;
    public RecordingManager recorder;
    public DigDictator dictator;
    public DigUIManager ui;

    GameObject Obj(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        // SetParent with false keeps local position, rotation and scale as set, rather than
        // holding the world pose.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // Under the inactive root this sets only activeSelf; nothing becomes active in the
        // hierarchy until Build activates root.
        go.SetActive(active);
        return go;
    }

    T Add<T>(string name, GameObject parent, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    Text Label(string name, GameObject parent, string text, bool active = true)
    {
        Text label = Add<Text>(name, parent, active);
        label.text = text;
        return label;
    }

    /// <summary>A gaze sprite button whose OnGazeInput is wired to what it does.</summary>
    T Button<T>(string name, GameObject parent, params UnityAction[] onInput) where T : BasicSpriteButton
    {
        // Each button gets an Image, whose sprite ShowElement prints, and a BoxCollider, which
        // makes ShowElement bracket it and gives the gaze something to hit.
        GameObject go = Obj(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<BoxCollider>();
        T button = go.AddComponent<T>();
        // Listeners are added in argument order and a UnityEvent invokes them in that order, so
        // Load opens its panel before LoadWorlds runs.
        foreach (UnityAction action in onInput) button.OnGazeInput.AddListener(action);
        return button;
    }

    GazeSpriteButton Button(string name, GameObject parent, params UnityAction[] onInput)
    {
        // Shorthand for the common case of a plain GazeSpriteButton.
        return Button<GazeSpriteButton>(name, parent, onInput);
    }

    Renderer Thumbnail(GameObject parent)
    {
        Renderer thumbnail = Add<Renderer>("Thumbnail", parent);
        // Each thumbnail gets its own fresh material. ShowElement prints "picture WxH" only once
        // that material has a main texture.
        thumbnail.sharedMaterial = new Material("Thumbnail");
        return thumbnail;
    }

    Renderer Rendered(string name, GameObject parent, string material)
    {
        Renderer renderer = Add<Renderer>(name, parent);
        // Mesh and material are named after the arguments, so printouts can tell the parts apart.
        renderer.gameObject.AddComponent<MeshFilter>().mesh = new Mesh(name);
        renderer.sharedMaterial = new Material(material);
        return renderer;
    }

    /// <summary>Builds the whole scene under an inactive root, then activates it so everything wakes in order.</summary>
    public static Scene Build()
    {
        var s = new Scene();
        // Every reference that BuildInto assigns is in place before activation, so the components'
        // Awake and OnEnable see a fully wired scene.
        s.BuildInto();
        s.root.SetActive(true);
        return s;
    }

    void BuildInto()
    {
        // Created first and inactive, so every later object stays inactive in the hierarchy until
        // Build.
        root = Obj("Scene", null, false);
        // Created early because BuildUI and the last assignments in BuildInto write into ui.
        ui = Add<DigUIManager>("DigUIManager", root);

        // One device object carries tracking, intro, gaze, SDK, account, keyboard and recorder;
        // Program reaches several of them through this class's fields.
        GameObject device = Obj("ARDevice", root);
        tracking = device.AddComponent<MergeMultiTarget>();
        device.AddComponent<IntroSequencer>();
        gaze = device.AddComponent<GazeCaster>();
        sdk = device.AddComponent<MergeCubeSDK>();
        device.AddComponent<MergeUserAccount>();
        keyboard = device.AddComponent<KeyboardManager>();
        recorder = device.AddComponent<RecordingManager>();

        GameObject audioObject = Obj("AudioManager", root);
        audioObject.AddComponent<AudioSource>();
        // The AudioSource is added before the AudioManager on the same object.
        AudioManager audio = audioObject.AddComponent<AudioManager>();
        audio.envClip = new AudioClip("Ambient");
        audio.miniCubeAddClip = new[] { new AudioClip("Add0"), new AudioClip("Add1") };
        audio.DefaultDestroySound = new AudioClip("Destroy");

        // Prefabs are kept under an inactive object, so they never wake themselves.
        GameObject prefabs = Obj("Prefabs", root, false);
        // The block prefab is tagged "Cube" and its only child is "Mesh", which is the first child
        // that Program.Show reads to count hidden blocks.
        GameObject block = Obj("Block", prefabs);
        block.tag = "Cube";
        block.AddComponent<BoxCollider>();
        block.AddComponent<Animator>();
        block.AddComponent<MiniCube>();
        Rendered("Mesh", block, "Block");

        // The item prefab, tagged "SpecialObject", is the prefab of cube types 12 to 15.
        GameObject special = Obj("SpecialObject", prefabs);
        special.tag = "SpecialObject";
        special.AddComponent<BoxCollider>();
        special.AddComponent<Animator>();
        special.AddComponent<SpecialObj>();
        Rendered("Mesh", special, "Item");

        GameObject pet = Obj("Pet", prefabs);
        pet.transform.localScale = Vector3.one * (0.0721f / 12);
        pet.AddComponent<AudioSource>();
        DigPetController petController = pet.AddComponent<DigPetController>();
        petController.child = Rendered("Body", pet, "Pet").transform;
        // The hop rises from 0 to 1 at half time and is back at 0 at time 1.
        petController.hopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        petController.jumpSound = new AudioClip("Jump");

        GameObject particle = Obj("BreakParticle", prefabs);
        particle.AddComponent<Renderer>();
        particle.AddComponent<CubeBreakParticalControl>();

        // ToolbarPanel.Start instantiates this prefab once per cube type.
        GameObject blockButton = Obj("BlockButton", prefabs);
        blockButton.AddComponent<BoxCollider>();
        BlockSelectionButton buttonPrefab = blockButton.AddComponent<BlockSelectionButton>();

        CubeDatabase database = Add<CubeDatabase>("CubeDatabase", root);
        // Sixteen types. Indices 0–11 are blocks named "Block0" to "Block11"; 12–15 are items
        // named "Item12" to "Item15", because the index carries on. Only type 9 is transparent and
        // only type 15 is jumpable. Only items get a prefab, and their special objType is what
        // sends them to the toolbar's items page.
        database.miniCubeTypes = new MiniCubeTypes[16];
        for (int i = 0; i < 16; i++)
        {
            bool item = i >= 12;
            string name = (item ? "Item" : "Block") + i;
            database.miniCubeTypes[i] = new MiniCubeTypes
            {
                mat = new Material(name),
                sprit = new Sprite(name),
                isTransparent = i == 9,
                prefab = item ? special.transform : null,
                objType = item ? ObjTypeEnum.special : ObjTypeEnum.cube,
                isJumpable = i == 15,
                key = name
            };
        }
        // Four meshes: Break0 to Break3.
        database.miniCubeMeshs = new[] { new Mesh("Break0"), new Mesh("Break1"), new Mesh("Break2"), new Mesh("Break3") };
        database.CubeBreakingParticles = particle.transform;

        CubeGenerator generator = Add<CubeGenerator>("CubeGenerator", root);
        WorldLoadUtility loadUtility = Add<WorldLoadUtility>("WorldLoadUtility", root);
        WorldSavingUtility savingUtility = Add<WorldSavingUtility>("WorldSavingUtility", root);
        WorldShareCore shareCore = Add<WorldShareCore>("WorldShareCore", root);
        Add<UserAccountCore>("UserAccountCore", root);
        dictator = Add<DigDictator>("DigDictator", root);
        DigInputControl input = Add<DigInputControl>("DigInputControl", root);
        DigTrackableEventHandler trackableHandler = Add<DigTrackableEventHandler>("DigTrackableEventHandler", root);
        trackableHandler.trackingFoundSound = new AudioClip("TrackingFound");
        trackableHandler.trackingLostSound = new AudioClip("TrackingLost");

        // The camera sits 0.25 units in front of the origin on −Z and faces it, with world up.
        camera = Add<Camera>("Main Camera", root);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 0f, -0.25f);
        camera.transform.rotation = Quaternion.LookRotation(-camera.transform.position, Vector3.up);

        GameObject skyCube = Obj("SkyCube", root);
        // WorldCube is the parent of the user's blocks, the highlight cube and the pets. Since the
        // highlight cube sits outside userWorld, Program.Show never counts it.
        GameObject worldCube = Obj("WorldCube", root);
        userWorld = Obj("UserWorld", worldCube);
        GameObject highlight = Obj("HighlightCube", worldCube);
        highlight.AddComponent<BoxCollider>();
        highlight.AddComponent<MiniCube>();
        Rendered("Frame", highlight, "Highlight");
        Rendered("Preview", highlight, "Preview");
        pets = Obj("Pets", worldCube);
        var spawns = new List<Transform>();
        // Four spawn points, local to Pets, at height 0.05 on the corners ±0.015 in x and z.
        foreach (Vector3 at in new[] { new Vector3(-0.015f, 0.05f, -0.015f), new Vector3(0.015f, 0.05f, -0.015f), new Vector3(-0.015f, 0.05f, 0.015f), new Vector3(0.015f, 0.05f, 0.015f) })
        {
            GameObject spawn = Obj("PetSpawn", pets);
            spawn.transform.localPosition = at;
            spawns.Add(spawn.transform);
        }

        generator.userWorldRoot = userWorld.transform;
        generator.defaultCubeRef = block.transform;
        generator.highlightCube = highlight.transform;
        generator.highlightCubeMaterial = new Material("HighlightGlow");

        trackableHandler.objectsToHide = new[] { pets };

        // BuildUI needs dictator already set, because it binds delegates to
        // dictator.SwapInputCommand and dictator.MakeNewCube.
        BuildUI(savingUtility, buttonPrefab);

        dictator.gazeCaster = gaze;
        dictator.digInputController = input;
        dictator.UIRoot = uiRoot;
        // includeInactive must be true: root is still inactive here, so without it nothing would
        // be found. Index 0 is the one DigTutorial that BuildUI creates.
        dictator.tutorialSequence = uiRoot.GetComponentsInChildren<DigTutorial>(true)[0];
        dictator.skyCube = skyCube;
        dictator.petPrefab = pet;
        dictator.petSpawnPositions = spawns.ToArray();
        dictator.petParent = pets.transform;
        dictator.worldCube = worldCube;
        ui.highlightCube = highlight.transform;
    }

    void BuildUI(WorldSavingUtility savingUtility, BlockSelectionButton buttonPrefab)
    {
        // Far above the cube, so no ray from the world reaches the buttons' colliders.
        uiRoot = Obj("UIRoot", root);
        uiRoot.transform.position = new Vector3(0f, 100f, 0f);
        // MainGUI is handed to ui as mainGUIPanels; every panel below is one of its children.
        GameObject mainGui = Obj("MainGUI", uiRoot);
        ui.mainGUIPanels = mainGui;

        UserToolbarPanel sideMenu = Add<UserToolbarPanel>("SideMenu", mainGui);
        ui.toolboxPanel = sideMenu;
        ui.mainSideMenu = sideMenu.gameObject;
        // The side menu's four toggles are grouped under this child.
        GameObject sideButtons = Obj("SideButtons", sideMenu.gameObject);

        ToolbarPanel toolbar = Add<ToolbarPanel>("Toolbar", mainGui);
        WorldOptionsPanel options = Add<WorldOptionsPanel>("WorldOptionsPanel", mainGui);
        NewWorldPanel newWorld = Add<NewWorldPanel>("NewWorld", mainGui);
        SaveWorldPanel saveWorld = Add<SaveWorldPanel>("SaveWorld", mainGui);
        LoadWorldPanel loadWorld = Add<LoadWorldPanel>("LoadWorld", mainGui);
        SettingsPanel settings = Add<SettingsPanel>("Settings", mainGui);
        ShareWorldPanel shareWorld = Add<ShareWorldPanel>("ShareWorld", mainGui);
        BrowseWorldPanel browseWorlds = Add<BrowseWorldPanel>("BrowseWorlds", mainGui);
        ui.toolbarPanel = toolbar;
        ui.worldOptionsPanel = options;
        ui.newWorldPanel = newWorld;
        ui.saveWorldPanel = saveWorld;
        ui.loadWorldPanel = loadWorld;
        ui.settingsPanel = settings;
        ui.shareWorldPanel = shareWorld;
        ui.browseWorldPanel = browseWorlds;
        // The panels list holds the same eight panels assigned to the single fields above.
        ui.panels = new List<GazeUIPanel> { toolbar, options, newWorld, saveWorld, loadWorld, settings, shareWorld, browseWorlds };

        sideMenu.toolboxButton = Button<GazeToggleSprite>("Toolbox", sideButtons, () => ui.TogglePanel(toolbar));
        sideMenu.worldOptionsButton = Button<GazeToggleSprite>("WorldOptions", sideButtons, () => ui.TogglePanel(options));
        sideMenu.settingsButton = Button<GazeToggleSprite>("Settings", sideButtons, () => ui.TogglePanel(settings));
        // Unlike the three toggles above, the input switch calls the dictator directly rather than
        // toggling a panel.
        GazeToggleSprite inputSwitch = Button<GazeToggleSprite>("InputSwitch", sideButtons, dictator.SwapInputCommand);

        // Each panel keeps its controls under an inactive "Content". Program's Press and Show skip
        // inactive objects, so these buttons appear only once something activates that Content.
        GameObject content = Obj("Content", toolbar.gameObject, false);
        // Tab 0 shows the blocks page and tab 1 the items page; the items page starts inactive, to
        // match tab 0.
        GazeSpriteButton blocksTab = Button("BlocksTab", content, () => toolbar.ActivatePanel(0));
        GazeSpriteButton itemsTab = Button("ItemsTab", content, () => toolbar.ActivatePanel(1));
        toolbar.blocksPage = Obj("BlocksPage", content);
        toolbar.itemsPage = Obj("ItemsPage", content, false);
        // Both highlights start hidden; ToolbarPanel activates and moves them.
        toolbar.hoverHighlight = Obj("HoverHighlight", content, false);
        toolbar.hoverLabel = Label("HoverLabel", toolbar.hoverHighlight, "");
        toolbar.selectionHighlight = Obj("SelectionHighlight", content, false);
        toolbar.selectionLabel = Label("SelectionLabel", toolbar.selectionHighlight, "");
        toolbar.buttonPrefab = buttonPrefab;

        content = Obj("Content", options.gameObject, false);
        Button("New", content, () => ui.TogglePanel(newWorld));
        options.saveButton = Button("Save", content, ui.SaveWorld);
        // Opens the load panel, then asks it to load worlds.
        options.loadButton = Button("Load", content, () => ui.TogglePanel(loadWorld), loadWorld.LoadWorlds);
        Button("Share", content, () => ui.TogglePanel(shareWorld), shareWorld.LoadWorldBrowser);
        Button("Browse", content, () => ui.TogglePanel(browseWorlds), browseWorlds.LoadWorldBrowser);

        content = Obj("Content", newWorld.gameObject, false);
        Label("Question", content, "Start a new world? This one is lost unless saved.");
        // Makes the new cube first, then closes the question.
        Button("ConfirmNew", content, dictator.MakeNewCube, () => ui.TogglePanel(newWorld));
        Button("CancelNew", content, () => ui.TogglePanel(newWorld));

        saveWorld.snapshotVisualHelper = Obj("SnapshotVisualHelper", saveWorld.gameObject, false);

        content = Obj("Content", loadWorld.gameObject, false);
        loadWorld.nextWorldButton = Button("NextWorld", content, loadWorld.ShowNextWorld);
        loadWorld.prevWorldButton = Button("PrevWorld", content, loadWorld.ShowPreviousWorld);
        Button("LoadSelected", content, loadWorld.LoadCurrentWorld);
        loadWorld.deleteButton = Button("DeleteWorld", content, loadWorld.DeleteSelectedWorld);
        // The delete question is an inactive sub-panel inside Content; CancelDelete only hides it
        // again.
        loadWorld.deleteConfirmationPanel = Obj("DeleteConfirmation", content, false);
        Label("Question", loadWorld.deleteConfirmationPanel, "Delete this world?");
        Button("ConfirmDelete", loadWorld.deleteConfirmationPanel, loadWorld.ConfirmWorldDelete);
        Button("CancelDelete", loadWorld.deleteConfirmationPanel, () => loadWorld.deleteConfirmationPanel.SetActive(false));
        Button("CloseLoad", content, loadWorld.StopLoadingWorlds);
        loadWorld.worldThumbnail = Thumbnail(content);
        loadWorld.worldName = Label("WorldName", content, "");
        loadWorld.originIcon = Add<Image>("OriginIcon", content);
        loadWorld.downloadedWorld = new Sprite("Downloaded");
        loadWorld.localWorld = new Sprite("Local");
        // The autosave entry has a 200×200 texture of its own.
        loadWorld.autosaveThumbnail = new Texture2D(200, 200);
        loadWorld.autosaveName = "Autosave";
        loadWorld.autosaveText = Label("AutosaveText", content, "Saved automatically").gameObject;
        loadWorld.currentIndexDisplay = Label("Index", content, "");
        loadWorld.totalIndexDisplay = Label("Total", content, "");

        content = Obj("Content", settings.gameObject, false);
        // Volume changes in steps of ±0.1 per press.
        Button("VolumeUp", content, () => settings.AdjustVolume(0.1f));
        Button("VolumeDown", content, () => settings.AdjustVolume(-0.1f));
        settings.volumeDisplay = Label("Volume", content, "");
        Button("Flashlight", content, settings.ToggleFlashlight);
        Button("Record", content, settings.ToggleRecording);

        content = Obj("Content", shareWorld.gameObject, false);
        shareWorld.nextWorldButton = Button("NextShare", content, shareWorld.ShowNextWorld);
        shareWorld.prevWorldButton = Button("PrevShare", content, shareWorld.ShowPreviousWorld);
        shareWorld.confirmButton = Button("ConfirmShare", content, shareWorld.ShareCurrentWorld);
        Button("CloseShare", content, shareWorld.StopLoadingWorlds);
        shareWorld.worldThumbnail = Thumbnail(content);
        shareWorld.worldName = Label("WorldName", content, "");

        content = Obj("Content", browseWorlds.gameObject, false);
        browseWorlds.nextWorldButton = Button("NextShared", content, browseWorlds.ShowNextWorld);
        browseWorlds.prevWorldButton = Button("PrevShared", content, browseWorlds.ShowPreviousWorld);
        browseWorlds.downloadButton = Button("DownloadShared", content, browseWorlds.DownloadCurrentWorld);
        browseWorlds.loadButton = Button("LoadShared", content, browseWorlds.LoadCurrentWorld);
        // The download and load buttons start hidden.
        browseWorlds.downloadButton.gameObject.SetActive(false);
        browseWorlds.loadButton.gameObject.SetActive(false);
        Button("CloseBrowse", content, browseWorlds.StopLoadingWorlds);
        browseWorlds.worldThumbnail = Thumbnail(content);
        browseWorlds.worldName = Label("WorldName", content, "");
        browseWorlds.loadingTexture = new Texture2D(1, 1);
        browseWorlds.loadingText = Label("LoadingText", content, "Loading...").gameObject;

        // The loading screen hangs straight off uiRoot, inactive, outside every panel.
        ui.loadingScreen = Label("LoadingScreen", uiRoot, "Loading...", false).gameObject;

        GameObject recording = Obj("RecordingOverlay", uiRoot, false);
        // The overlay's StopRecording calls the same ToggleRecording as the settings panel's
        // Record button.
        Button("StopRecording", recording, settings.ToggleRecording);
        settings.recordingVisualRoot = recording;
        settings.fullscreenViewSetup = Label("FullscreenView", recording, "Recording", false).gameObject;
        settings.headsetViewSetup = Label("HeadsetView", recording, "Recording", false).gameObject;

        // The snapshot prompt and the overwrite question sit straight under uiRoot and start
        // inactive.
        savingUtility.screenshotHelper = Label("SnapshotHelper", uiRoot, "Tap to take the world's picture", false).gameObject;
        savingUtility.cameraFlashEffect = Add<Animator>("Flash", uiRoot);
        GameObject overrideBox = Label("OverrideBox", uiRoot, "A world with that name exists. Overwrite it?", false).gameObject;
        // Confirming calls OverrideFilename and then hides the box; cancelling hides the box first
        // and then calls SaveWorld.
        Button("ConfirmOverride", overrideBox, savingUtility.OverrideFilename, () => overrideBox.SetActive(false));
        Button("CancelOverride", overrideBox, () => overrideBox.SetActive(false), savingUtility.SaveWorld);
        savingUtility.overrideConfirmationBox = overrideBox;

        DigTutorial tutorial = Add<DigTutorial>("Tutorial", uiRoot);
        // The tutorial gets references to buttons built above, not copies of them.
        tutorial.toolbox = sideMenu.toolboxButton;
        tutorial.itemsTab = itemsTab;
        tutorial.blocksTab = blocksTab;
        tutorial.inputSwitchButton = inputSwitch;
        GameObject tutorialObject = tutorial.gameObject;
        // Label adds its object as the newest child of the tutorial, so the last child is the one
        // just made; it gets a Canvas and stays inactive.
        Canvas Instruction(string name, string text)
        {
            Label(name, tutorialObject, text, false);
            return tutorialObject.transform.GetChild(tutorialObject.transform.childCount - 1).gameObject.AddComponent<Canvas>();
        }
        // Fourteen inactive instructions. The item steps have object names
        // ("ReopenMenuForItemInstruction", "ChangeTabInstruction") that differ from their field
        // names, and Show and Press go by the object names.
        tutorial.welcomeInstruction = Instruction("WelcomeInstruction", "Welcome! Tap the cube to build a block.");
        tutorial.toolboxOpenInstruction = Instruction("ToolboxOpenInstruction", "Open the toolbox.");
        tutorial.blockSwitchInstruction = Instruction("BlockSwitchInstruction", "Pick the highlighted block.");
        tutorial.closeToolboxInstruction = Instruction("CloseToolboxInstruction", "Close the toolbox.");
        tutorial.secondCubeInstruction = Instruction("SecondCubeInstruction", "Build with your new block.");
        tutorial.reopenToolboxInstruction = Instruction("ReopenToolboxInstruction", "Open the toolbox again.");
        tutorial.inputSwitchInstruction = Instruction("InputSwitchInstruction", "Switch to destroying.");
        tutorial.closeToolboxAgainInstruction = Instruction("CloseToolboxAgainInstruction", "Close the toolbox.");
        tutorial.destroyBlockInstruction = Instruction("DestroyBlockInstruction", "Tap a block to destroy it.");
        tutorial.reopenMenuForSpecObjInstruction = Instruction("ReopenMenuForItemInstruction", "Open the toolbox for an item.");
        tutorial.changeTabToSpecObjInstruction = Instruction("ChangeTabInstruction", "Open the items tab.");
        tutorial.selectSpecObjInstruction = Instruction("SelectItemInstruction", "Pick the highlighted item.");
        tutorial.placeSpecObjInstruction = Instruction("PlaceItemInstruction", "Tap the cube to place it.");
        tutorial.tutorialCompleteInstruction = Instruction("TutorialCompleteInstruction", "Well done! Tap to start building.");
    }
}
