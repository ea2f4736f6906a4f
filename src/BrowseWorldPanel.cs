/*
 * Drives a gaze panel for browsing worlds shared online, one at a time, through the world list
 * held by WorldShareCore. LoadWorldBrowser starts the fetch behind a loading screen and hides the
 * toolbar, world cube and game controls. Its ready callback calls UpdateVisuals, which sets the
 * arrows, the download or load button and the name, then asks for the thumbnail. Next and previous
 * move a clamped index and redraw. Loading a world or closing the panel restores what was hidden
 * and resets the index.
 */
using DigCore;
using UnityEngine;
using UnityEngine.UI;

public class BrowseWorldPanel : GazeUIPanel
{
	/// <summary>
	/// Position of the shown world in WorldShareCore.instance.onlineWorldList, clamped by the arrow
	/// methods and reset to 0 on close.
	/// </summary>
	private int currentWorldBrowserIndex;

	private bool firstPass = true;
	/// <summary>
	/// Texture decompressed for the current thumbnail, kept so the next thumbnail can destroy it.
	/// </summary>
	private Texture2D shownThumbnail;
	public Renderer worldThumbnail;
	public Text worldName;
	public BasicSpriteButton nextWorldButton;
	public BasicSpriteButton prevWorldButton;
	/// <summary>
	/// Put on the thumbnail renderer while a thumbnail is still being fetched.
	/// </summary>
	public Texture2D loadingTexture;
	public BasicSpriteButton downloadButton;
	public BasicSpriteButton loadButton;
	public GameObject loadingText;

    public override void Start()
    {
        base.Start();
        // Nothing in this class removes this handler, so server errors reach the panel whether it
        // is open or not; HandleServerError checks isActive for that reason.
        WorldShareCore.instance.serverErrorCatch += HandleServerError;
    }

    public void LoadWorldBrowser()
	{
        WorldShareCore.instance.StartWorldBroswer();

		// The loading screen goes up before the fetch starts, and HandleWorldBrowserReady takes it
		// down when WorldShareCore calls back.
		DigUIManager.instance.TurnOnLoadingScreen();
        WorldShareCore.instance.StartViewSharedWorld(HandleWorldBrowserReady);
		DigUIManager.instance.HideToolbar();
		DigDictator.instance.DisableGameControls();
		DigDictator.instance.HideWorldCube();
	}

	private void HandleWorldBrowserReady()
	{
		DigUIManager.instance.TurnOffLoadingScreen();
		UpdateVisuals();
	}

	public void DownloadCurrentWorld()
	{
		DigUIManager.instance.TurnOnLoadingScreen();

        // Completion calls UpdateVisuals, so the download and load buttons are set again from the
        // entry's isDownloaded flag.
        WorldShareCore.instance.DownloadTheWorld(currentWorldBrowserIndex, HandleWorldDownloadComplete);
	}

	private void HandleWorldDownloadComplete()
	{
        Debug.Log("Download Complete");
		DigUIManager.instance.TurnOffLoadingScreen();
		UpdateVisuals();
	}

	public void LoadCurrentWorld()
	{
        Debug.Log("Load Current World - " + WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].worldName);
		// Hands the shown entry's name, ID and zipped thumbnail to CubeDatabase, then closes the
		// browser, which resets the index to 0.
		CubeDatabase.ins.DirectLoadOnlineWorld(WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].worldName, WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].worldID, WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].thumbZipped);
		StopLoadingWorlds();
	}

	public void StopLoadingWorlds()
	{
        Debug.Log("End View Shared World");
        // The shared-world view is ended first, then the world cube, toolbar and controls hidden
        // by LoadWorldBrowser are restored, and TogglePanel is called with this panel.
        WorldShareCore.instance.EndViewSharedWorld();
		DigDictator.instance.ShowWorldCube();
		DigUIManager.instance.ShowToolbar();
		DigUIManager.instance.TogglePanel(this);
		DigDictator.instance.EnableGameControls();
		CleanWorldData();
	}

	private void CleanWorldData()
	{
		currentWorldBrowserIndex = 0;
		firstPass = true;
	}

	private void UpdateVisuals()
	{
		UpdateLeftRightButtons();

        // With an empty list or an index past its end, only the arrows are updated, and that has
        // already happened above.
        if(WorldShareCore.instance.onlineWorldList.Count > currentWorldBrowserIndex) 
        {
            if (WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].isDownloaded)
            {
                downloadButton.gameObject.SetActive(false);
                loadButton.gameObject.SetActive(true);
            }
            else
            {
                downloadButton.gameObject.SetActive(true);
                loadButton.gameObject.SetActive(false);
            }

            worldName.text = WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].worldName;
            // The loading text and loadingTexture stay in place until HandleThumbDownloadComplete
            // swaps in the real thumbnail.
            loadingText.SetActive(true);
            worldThumbnail.material.mainTexture = loadingTexture;
            Debug.Log(currentWorldBrowserIndex + " and actual: " + WorldShareCore.instance.onlineWorldList.Count);
            WorldShareCore.instance.DisplayWorld(currentWorldBrowserIndex, HandleThumbDownloadComplete);
        }
	}

	private void HandleThumbDownloadComplete()
	{
        Debug.Log("Should have thumbnail");
        // Reads the index at callback time, so if the user moved on before the download finished,
        // the thumbnail shown is the one for the new index, once that one has arrived too.
        if (WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].thumbZipped == null)
            return;
		loadingText.SetActive(false);
        // The texture made for the thumbnail before is destroyed.
        Destroy(shownThumbnail);
        worldThumbnail.material.mainTexture = shownThumbnail = CubeDatabase.ins.DecompressThumb(WorldShareCore.instance.onlineWorldList[currentWorldBrowserIndex].thumbZipped);
	}

	public void ShowNextWorld()
	{
		currentWorldBrowserIndex++;
        // Clamping keeps the index on the last entry. With 5 worlds at index 4, the index goes to
        // 5, clamps back to 4, and the same world is redrawn.
        currentWorldBrowserIndex = Mathf.Clamp(currentWorldBrowserIndex, 0, WorldShareCore.instance.onlineWorldList.Count-1);
		UpdateVisuals();
	}

	public void ShowPreviousWorld()
	{
		currentWorldBrowserIndex--;
		// At index 0 the decrement gives -1, which clamps back to 0.
		currentWorldBrowserIndex = Mathf.Clamp(currentWorldBrowserIndex, 0, WorldShareCore.instance.onlineWorldList.Count-1);
		UpdateVisuals();
	}

	private void UpdateLeftRightButtons()
	{
        // With 3 worlds, index 0 enables next and disables previous, and index 2 disables next and
        // enables previous.
        if (currentWorldBrowserIndex < WorldShareCore.instance.onlineWorldList.Count - 1)
        {
			nextWorldButton.EnableButton();
		}
		else
		{
			nextWorldButton.DisableButton();
		}

		if (currentWorldBrowserIndex > 0)
		{
			prevWorldButton.EnableButton();
		}
		else
		{
			prevWorldButton.DisableButton();
		}
	}

    private void HandleServerError(string message)
    {
        Debug.LogError("SERVER ERROR CODE: " + message);
        // A failed fetch or download ends the browser's wait, so it can be used or closed again.
        if (isActive)
            DigUIManager.instance.TurnOffLoadingScreen();
    }
}
