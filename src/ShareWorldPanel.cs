/*
 * Pages through the player's worlds so one can be picked and shared online. LoadWorldBrowser
 * subscribes to WorldLoadUtility's events and starts loading; each arriving entry is counted, and
 * the first one is drawn. ShareCurrentWorld uploads the shown world through WorldShareCore unless
 * CubeDatabase reports it as already shared. During the upload, controls and the confirm button
 * stay locked behind a loading screen until the upload callback closes the browser. Closing
 * unsubscribes, restores the world cube, toolbar and controls, and resets the index and counters.
 */
using DigCore;
using UnityEngine;
using UnityEngine.UI;

public class ShareWorldPanel : GazeUIPanel
{
	private int currentWorldBrowserIndex;

	private int currentWorldsCount;

	private bool reachedEndOfWorlds;

	private bool firstPass = true;
	private Texture2D shownThumbnail;
	public Renderer worldThumbnail;
	public Text worldName;
	public BasicSpriteButton nextWorldButton;
	public BasicSpriteButton prevWorldButton;
	public GazeSpriteButton confirmButton;

    public override void Start()
    {
        base.Start();
        // Nothing in this class removes this handler, so errors are logged whether the panel is
        // open or not.
        WorldShareCore.instance.serverErrorCatch += HandleServerError;
    }

    public void LoadWorldBrowser()
	{
        WorldShareCore.instance.StartWorldBroswer();
        WorldLoadUtility.instance.OnDataAdded += HandleNewWorldEntries;
		WorldLoadUtility.instance.OnDataEndReached += HandleLastWorldReached;
		WorldLoadUtility.instance.BeginLoadingWorlds(true);
		DigDictator.instance.DisableGameControls();
		DigDictator.instance.HideWorldCube();
		// This runs before any entry arrives. With index 0 and count 0, next is disabled unless
		// the end is already marked.
		ValidateList();
	}

	public void StopLoadingWorlds()
	{
		CubeDatabase.ins.StopLoadAllMyWorlds();
		WorldLoadUtility.instance.OnDataAdded -= HandleNewWorldEntries;
		WorldLoadUtility.instance.OnDataEndReached -= HandleLastWorldReached;
		DigDictator.instance.ShowWorldCube();
		DigUIManager.instance.ShowToolbar();
		DigUIManager.instance.TogglePanel(this);
		DigDictator.instance.EnableGameControls();
		CleanWorldData();
	}

	private void CleanWorldData()
	{
		WorldLoadUtility.instance.CleanLoadData();
		currentWorldBrowserIndex = 0;
		currentWorldsCount = 0;
		reachedEndOfWorlds = false;
		firstPass = true;
	}

	public void ShareCurrentWorld()
	{
		// For a world that is already shared, nothing happens and nothing is shown; only an
		// unshared world starts an upload.
		if (!CubeDatabase.ins.IsWorldShared(WorldLoadUtility.instance.worlds[currentWorldBrowserIndex].name))
		{
            WorldShareCore.instance.ShareWorld(WorldLoadUtility.instance.worlds[currentWorldBrowserIndex].name, HandleWorldUploadComplete);
			DigDictator.instance.DisableGameControls();
			confirmButton.DisableButton();
			DigUIManager.instance.TurnOnLoadingScreen();
		}
	}

	private void HandleWorldUploadComplete()
	{
		// Upload done: this undoes what ShareCurrentWorld locked, then closes the browser.
		DigDictator.instance.EnableGameControls();
		confirmButton.EnableButton();
		DigUIManager.instance.TurnOffLoadingScreen();
		StopLoadingWorlds();
	}

	public void ShowNextWorld()
	{
		currentWorldBrowserIndex++;
		// Going past the last entry wraps to 0, so with 3 worlds the index goes 2, then 3, then
		// back to 0. On the last entry ValidateList sets next; on any other entry previous is
		// enabled.
		if (currentWorldBrowserIndex > currentWorldsCount - 1)
		{
			currentWorldBrowserIndex = 0;
		}
		else if (currentWorldBrowserIndex == currentWorldsCount - 1)
		{
			ValidateList();
		}
		else if (currentWorldBrowserIndex > -1)
		{
			prevWorldButton.EnableButton();
		}
		SetWorldData(currentWorldBrowserIndex);
	}

	public void ShowPreviousWorld()
	{
		currentWorldBrowserIndex--;
		// Stops at 0 and disables previous there; unlike next, it does not wrap.
		if (currentWorldBrowserIndex < 0)
		{
			currentWorldBrowserIndex = 0;
			prevWorldButton.DisableButton();
		}
		SetWorldData(currentWorldBrowserIndex);
	}

	private void ValidateList()
	{
		if (currentWorldBrowserIndex < currentWorldsCount || reachedEndOfWorlds)
		{
			nextWorldButton.EnableButton();
		}
		else
		{
			nextWorldButton.DisableButton();
		}
	}

	private void SetWorldData(int index)
	{
		// Unlike LoadWorldPanel, there is no guard for a negative index; the caller must pass a
		// valid one. The texture made for the world before is destroyed.
		Destroy(shownThumbnail);
		Texture2D currentWorldThumbnail = shownThumbnail = new Texture2D(0, 0);
        Debug.LogWarning("WorldLoadUt " + WorldLoadUtility.instance.worlds.Count + "  currentWorldThumbnail " + currentWorldThumbnail);
		currentWorldThumbnail.LoadImage(WorldLoadUtility.instance.worlds[index].thumbnail);
		worldThumbnail.material.mainTexture = currentWorldThumbnail;
		worldName.text = WorldLoadUtility.instance.worlds[index].name;
	}

	private void HandleNewWorldEntries()
	{
		if (firstPass)
		{
			// The first entry draws index 0 with previous on and next off. ValidateList then turns
			// next on, since 0 is below the new count of 1.
			SetWorldData(currentWorldBrowserIndex);
			prevWorldButton.EnableButton();
			nextWorldButton.DisableButton();
			firstPass = false;
		}
		currentWorldsCount++;
		ValidateList();
	}

	private void HandleLastWorldReached()
	{
		reachedEndOfWorlds = true;
	}

    private void HandleServerError(string message)
    {
        Debug.LogError("SERVER ERROR CODE: " + message);
    }
}
