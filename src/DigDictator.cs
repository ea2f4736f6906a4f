/*
 * Drives the game's start and switches controls on and off. Start subscribes to the intro,
 * view-mode, generation and save/load events, hides the UI, then starts the intro. When the intro
 * finishes, BeginGame either runs the tutorial on a newly generated world or loads the autosave.
 * Generation and save/load both disable controls while they run and re-enable them one second
 * after they end.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class DigDictator : MonoBehaviour {

    public static DigDictator instance;
    public GazeCaster gazeCaster;
    public DigInputControl digInputController;
    public GameObject UIRoot;
    public DigTutorial tutorialSequence;
    public GameObject skyCube;
    bool isInitialized;
    bool isDoneGeneratingCube;

    public GameObject petPrefab;
    public Transform[] petSpawnPositions;
    public Transform petParent;

    public GameObject worldCube;

    /// <summary>
    /// A second instance destroys its own GameObject, leaving the first as instance.
    /// </summary>
    void Awake() {
        //singleton pattern setup
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            DestroyImmediate(this.gameObject);
        }
    }

	void Start () {
        IntroSequencer.instance.OnIntroSequenceComplete += StartGame;

        MergeCube.MergeCubeSDK.instance.OnViewModeSwap += HandleFullscreenModeSwap;

        CubeGenerator.ins.generatingCubeStateChange += HandleWorldLoadStateChange;

        CubeDatabase.ins.dataSaveLoadStateChange += HandleWorldSaveStateChange;

        UIRoot.SetActive(false);

        isInitialized = true;

        IntroSequencer.instance.StartIntroSequencer();
	}

    public void StartGame()
    {
        StartCoroutine(BeginGame());
    }

    IEnumerator BeginGame()
    {
        // BeginGame can be started by the intro event, so it waits until Start has finished its
        // setup.
        yield return new WaitUntil(() => isInitialized);

        Debug.Log("Starting Dig Game");

        skyCube.SetActive(true);

        // A first start, with no autosave yet, runs the tutorial on a new world.
        if (!CubeDatabase.ins.IsAutoSaveExist)
        {
            StartCoroutine(BeginDigTutorial());
            yield break;
        }

        InitializeMainGameFromScratch();
    }

    IEnumerator BeginDigTutorial() {
        //prep stuff we'll need later
        CubeGenerator.ins.SetCubeType(7);
        skyCube.SetActive(true);

        //Make a new cube
        Debug.Log("making cube for tutorial");
        // GenerateBaseCube raises the state change with true synchronously. This handler therefore
        // runs, and unsubscribes itself, inside MakeNewCube on that first notification.
        CubeGenerator.ins.generatingCubeStateChange += OnCubeGenComplete;
        MakeNewCube();

        UIRoot.SetActive(true);

        // The tutorial runs as a coroutine and calls ContinueMainGameFromTutorial when it
        // finishes.
        StartCoroutine(tutorialSequence.StartTutorial(ContinueMainGameFromTutorial));

        yield return new WaitForEndOfFrame();
    }

    void OnCubeGenComplete(bool isGenerating){
        CubeGenerator.ins.generatingCubeStateChange -= OnCubeGenComplete;
        isDoneGeneratingCube = true;
    }

    void ContinueMainGameFromTutorial()
    {
        UIRoot.SetActive(true);
    }

    void InitializeMainGameFromScratch() {
        UIRoot.SetActive(true);

        if (CubeDatabase.ins.IsAutoSaveExist)
        {
            CubeDatabase.ins.LoadAutoSave();
            // After loading, 6 pets appear: the first after 2 seconds, then one every second.
            SpawnPets(6, 2f, 1f);
        }
        else
        {
            MakeNewCube();
        }
    }

    public void SpawnPets(int count, float initialDelay, float delayBetween = 0f)
    {
        StartCoroutine(StartSpawningPets(count, initialDelay, delayBetween));
    }

    IEnumerator StartSpawningPets(int count, float initialDelay, float delayBetween)
    {
        yield return new WaitForSeconds(initialDelay);

        for (int i = 0; i < count; i++)
        {
            // The spawn point is chosen at random for each pet, so points can repeat. The array
            // must not be empty.
            int chosenSpawn = Random.Range(0, petSpawnPositions.Length);
            Instantiate(petPrefab, petSpawnPositions[chosenSpawn].position, petSpawnPositions[chosenSpawn].rotation, petParent);
            yield return new WaitForSeconds(delayBetween);
        }
    }

    public void MakeNewCube(){
        // Pets start spawning alongside world generation: 6 pets, the first after 3 seconds, then
        // every 0.5 seconds.
        SpawnPets(6, 3f, 0.5f);
        CubeGenerator.ins.GenerateBaseCube();
    }

    void HandleWorldSaveStateChange(bool isSaving)
    {
        if (isSaving)
        {
            instance.DisableGameControls();
        }
        else
        {
            // Invoke looks the method up by name, so renaming ReenableGameControls breaks this
            // call silently.
            Invoke("ReenableGameControls", 1);
         }
    }

    void HandleWorldLoadStateChange(bool isGenerating){
        if(isGenerating){
            instance.DisableGameControls();
        }else{
            // The one-second delay keeps input off briefly after a rebuild ends.
            Invoke("ReenableGameControls", 1);
        }
    }

    void ReenableGameControls(){
        instance.EnableGameControls();
    }

    void HandleFullscreenModeSwap(bool isInDouble){

    }

    public void EnableGameControls() {
        digInputController.EnableGameControls();
    }

    public void DisableGameControls()
    {
        digInputController.DisableGameControls();
    }

    public void ShowWorldCube(){
        worldCube.SetActive(true);
        skyCube.SetActive(true);
    }

    public void HideWorldCube(){
        worldCube.SetActive(false);
        skyCube.SetActive(false);
    }

    public void SwapInputCommand() {
        digInputController.SwapInputCommand();
    }

    public void SetInputCommand(InputCommand command) {
        digInputController.SetInputCommand(command);
    }

    public void DebugMessage(string message){
        Debug.Log(message);
    }

}
