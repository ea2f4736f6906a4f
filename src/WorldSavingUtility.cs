/*
 * Runs the save flow for a world. SaveWorld locks saving, loading and the toolbar and asks for a
 * name on the on-screen keyboard, and ProcessUserResult either continues or shows an overwrite box
 * whose confirmation calls OverrideFilename. QuerySnapshot then waits for a gaze trigger,
 * CaptureScreen grabs a square from the screen centre as a JPG thumbnail, and CompileWorldDescr
 * saves the name and thumbnail and restores the UI and controls. The name, thumbnail and pending
 * response are held in fields between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MergeCube;
using EllatecDigCubeDatabase;


public class WorldSavingUtility : MonoBehaviour {
	public static WorldSavingUtility instance;

	string userDefinedWorldName;
	byte[] userDefinedWorldThumbnail;
	KeyboardInputResponse lastResponse;

	public int screenshotSize = 200;

	public GameObject overrideConfirmationBox;
	public GameObject screenshotHelper;
	public Animator cameraFlashEffect;
	RenderTexture tmpRT;


	private void Awake() {
		if (instance == null) {
			instance = this;
		} else if(instance != this){
			DestroyImmediate(this.gameObject);
		}
	}
	
	#region SAVING WORLD
	public void SaveWorld(){
		// Disable all other interactions
		DigUIManager.instance.DisableSaveLoad();
		DigUIManager.instance.HideToolbar();
		
		QueryFilename ();
	}

	void QueryFilename(){
		DigDictator.instance.HideWorldCube();
		KeyboardManager.instance.OpenKeyboard(ProcessUserResult);
	}

	void ProcessUserResult(KeyboardInputResponse result){
		switch (result.responseCode) {
		case ResultCode.SUCCESS:
			// A new name goes straight to capture; an existing name is kept in lastResponse until
			// the overwrite is confirmed.
			if(!CubeDatabase.ins.IsNameExist(result.value)){
				DigDictator.instance.ShowWorldCube();
				userDefinedWorldName = result.value;
				QuerySnapshot ();
			} else {
				overrideConfirmationBox.SetActive(true);
				lastResponse = result;
			}

			break;
		case ResultCode.USER_CANCEL:
			DigDictator.instance.ShowWorldCube();
			DigUIManager.instance.ShowMainGUI();

            // Re-enable Other Interactions
            DigUIManager.instance.ShowToolbar();
			DigUIManager.instance.EnableSaveLoad();
			DigDictator.instance.EnableGameControls();			
			break;
		case ResultCode.ERROR:
			// A keyboard error ends the save as a cancel does.
			goto case ResultCode.USER_CANCEL;
		}
	}

	public void OverrideFilename(){
		// Acts once per pending response; the response is then cleared, so a second confirmation
		// does nothing.
		if(lastResponse != null){
			DigDictator.instance.ShowWorldCube();
			userDefinedWorldName = lastResponse.value;
			QuerySnapshot ();
			lastResponse = null;
		}
	}

	void QuerySnapshot() {
		screenshotHelper.SetActive(true);
		DigDictator.instance.DisableGameControls ();
		// The gaze trigger is listened for only one second after the helper appears.
		Invoke ("RegisterTrigger", 1.0f);
	}

	void RegisterTrigger(){
		GazeCaster.instance.OnGaze_InputDown += OnTrigger;
	}

	void OnTrigger(){
		CaptureScreenshot ();
		// Unsubscribing after the first trigger keeps each save to one capture.
		GazeCaster.instance.OnGaze_InputDown -= OnTrigger;
	}

	void CaptureScreenshot(){
		DigUIManager.instance.HideAllGUI();
		screenshotHelper.SetActive(false);
		StartCoroutine (CaptureScreen ());
	}
	
	IEnumerator CaptureScreen() {
		Camera.main.clearFlags = CameraClearFlags.Skybox;
		// Pixels can be read only after the frame is rendered, hence the wait.
		yield return new WaitForEndOfFrame();
		
		Texture2D tex = new Texture2D(screenshotSize, screenshotSize);
		if (MergeCubeSDK.instance.viewMode == MergeCubeSDK.ViewMode.FULLSCREEN) {
			// Reads a centred square: on a 1920 by 1080 screen with size 200, the rectangle starts
			// at 960 - 100 = 860 and 540 - 100 = 440.
			tex.ReadPixels(new Rect(Mathf.RoundToInt(Screen.width / 2f) - (int)(screenshotSize / 2f),
			                        Mathf.RoundToInt(Screen.height / 2f) - (int)(screenshotSize / 2f),
			                        screenshotSize, screenshotSize), 0, 0);
		} 
		
		if (MergeCubeSDK.instance.viewMode == MergeCubeSDK.ViewMode.STANDARD) {
			// In this mode the camera draws into a texture, so that texture is made active for the
			// read and the previous one is restored afterwards.
			tmpRT = RenderTexture.active;
			RenderTexture.active = Camera.main.targetTexture;
			tex.ReadPixels(new Rect(Mathf.RoundToInt(Camera.main.targetTexture.width / 2f) - (int)(screenshotSize / 2f),
			                        Mathf.RoundToInt(Camera.main.targetTexture.height / 2f) - (int)(screenshotSize / 2f),
			                        screenshotSize, screenshotSize), 0, 0);
		}
		
		tex.Apply();
		
		// JPG quality 25 out of 100 keeps the thumbnail small.
		userDefinedWorldThumbnail = tex.EncodeToJPG(25);
		if (MergeCubeSDK.instance.viewMode == MergeCubeSDK.ViewMode.FULLSCREEN) {
		} else {
			RenderTexture.active = tmpRT;
		}
		
		Resources.UnloadUnusedAssets ();
		cameraFlashEffect.Play("Flash");
		yield return new WaitForEndOfFrame();
		
		Camera.main.clearFlags = CameraClearFlags.SolidColor;
		CompileWorldDescr ();
	}

	void CompileWorldDescr(){
		// The UI below is restored whether or not the save was made.
		if(userDefinedWorldName != null && userDefinedWorldThumbnail != null) {
			CubeDatabase.ins.SaveWorld(userDefinedWorldName, userDefinedWorldThumbnail);
        } else {
			Debug.LogError("World Save Failed: /nWorldName: " + userDefinedWorldName + "/nWorldThumbnail: " + userDefinedWorldThumbnail);
        }

        DigUIManager.instance.ShowMainGUI();

        // Re-enable Other Interactions
        DigUIManager.instance.ShowToolbar();
		DigUIManager.instance.EnableSaveLoad();
        DigDictator.instance.EnableGameControls();
    }
	#endregion
}
