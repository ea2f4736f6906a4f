/*
 * Settings panel for screen recording, the flashlight and volume. ToggleRecording starts a
 * recording named from the current date and time, closes the panel, and shows the recording
 * overlay that matches the view mode. A second call, or the Invoke after 30 seconds, stops it
 * behind a loading screen, with controls and the world hidden until HandleRecSaveComplete restores
 * them.
 */
using System;
using MergeCube;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : GazeUIPanel
{
	private bool isRecording;

    private bool shouldUseMicrophone;
	
    public Text volumeDisplay;

    public GameObject recordingVisualRoot;

    public GameObject fullscreenViewSetup;
    public GameObject headsetViewSetup;

	public override void Start()
	{
        base.Start();
        volumeDisplay.text = Mathf.RoundToInt(AudioManager.ins.GetVolume() * 100).ToString();
	}

	public void ToggleRecording()
	{
		// Cancels any pending 30-second auto-stop, so a manual stop cannot be followed by a second
		// toggle.
		CancelInvoke("ToggleRecording");
		if (!isRecording)
		{
			Invoke("ToggleRecording", 30);
			// Name parts are not zero-padded, so day 5 of month 3 at 14:07 gives 5_3 before the
			// year and 14_7 after it.
			RecordingManager.instance.StartRec(DateTime.Now.Day.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString(), HandleRecSaveComplete);
			isRecording = true;
			DigUIManager.instance.TogglePanel(this);
			if (MergeCubeSDK.instance.viewMode == MergeCubeSDK.ViewMode.FULLSCREEN)
			{
				fullscreenViewSetup.SetActive(true);
				headsetViewSetup.SetActive(false);
			}
			else
			{
				headsetViewSetup.SetActive(true);
				fullscreenViewSetup.SetActive(false);
			}
			recordingVisualRoot.SetActive(true);
			SetGraphics();
		}
		else
		{
			recordingVisualRoot.SetActive(false);
			headsetViewSetup.SetActive(false);
			fullscreenViewSetup.SetActive(false);
			DigDictator.instance.DisableGameControls();
			DigUIManager.instance.TurnOnLoadingScreen();
			DigUIManager.instance.highlightCube.gameObject.SetActive(false);
			DigDictator.instance.HideWorldCube();
			RecordingManager.instance.StopRec();
			isRecording = false;
		}
	}

	public void HandleRecSaveComplete()
	{
		DigDictator.instance.EnableGameControls();
		DigUIManager.instance.TurnOffLoadingScreen();
		DigUIManager.instance.highlightCube.gameObject.SetActive(true);
		DigDictator.instance.ShowWorldCube();
	}

	public void ToggleFlashlight()
	{
        MergeCubeSDK.instance.SwitchFlashLight();
        
		DigUIManager.instance.TogglePanel(this);	
		SetGraphics();
	}

	public void AdjustVolume(float amount)
	{
		AudioManager.ins.AdjustVolume(amount);
        // The display shows the volume times 100, rounded, so 0.456 shows 46.
        volumeDisplay.text = Mathf.RoundToInt(AudioManager.ins.GetVolume() * 100).ToString();
    }

	private void SetGraphics()
	{
		// Runs after the panel is toggled from recording or the flashlight, setting the three
		// toolbox buttons' visuals to false.
		DigUIManager.instance.toolboxPanel.toolboxButton.SetSpriteVisuals(false);
		DigUIManager.instance.toolboxPanel.worldOptionsButton.SetSpriteVisuals(false);
		DigUIManager.instance.toolboxPanel.settingsButton.SetSpriteVisuals(false);
	}
}
