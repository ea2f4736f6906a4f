/*
 * Pages through the player's saved worlds, with an optional autosave page at index -1 ahead of
 * them. LoadWorlds subscribes to WorldLoadUtility's events and starts loading. Entries then arrive
 * one at a time through HandleNewWorldEntries, which draws the first page and counts entries, and
 * HandleLastWorldReached marks the end. Paging, deleting and loading all read
 * WorldLoadUtility.instance.worlds at the current index. StopLoadingWorlds unsubscribes, restores
 * the world cube, toolbar and controls, and resets the counters so the next LoadWorlds starts
 * fresh.
 */
using DigCore;
using UnityEngine;
using UnityEngine.UI;

public class LoadWorldPanel : GazeUIPanel
{
	/// <summary>
	/// Starts at -1, the autosave page; LoadWorlds moves it to 0 when no autosave exists.
	/// </summary>
	private int currentWorldBrowserIndex = -1;

	/// <summary>
	/// Number of entries received so far. It grows with each OnDataAdded and is read back from the
	/// list after a delete.
	/// </summary>
	private int currentWorldsCount;

	/// <summary>
	/// Set by OnDataEndReached; once true, ValidateList leaves next enabled.
	/// </summary>
	private bool reachedEndOfWorlds;

	/// <summary>
	/// True until the first entry arrives, and that first entry puts the first page on screen.
	/// </summary>
	private bool firstPass = true;
	private Texture2D shownThumbnail;
	public Renderer worldThumbnail;
	public Text worldName;
	public BasicSpriteButton nextWorldButton;
	public BasicSpriteButton prevWorldButton;
	public Texture2D autosaveThumbnail;
	public Image originIcon;
	public Sprite downloadedWorld;
	public Sprite localWorld;
	public string autosaveName;
	public GameObject autosaveText;
	public GameObject deleteConfirmationPanel;
	public Text currentIndexDisplay;
	public Text totalIndexDisplay;
	public BasicSpriteButton deleteButton;

	private void Start()
	{
		OnPanelActivate += PanelActive;
	}

	private void PanelActive(GazeUIPanel panel)
	{
	}

	public void LoadWorlds()
	{
		// Handlers are added here and removed in StopLoadingWorlds, so each open and close pair
		// leaves no extra subscription.
		WorldLoadUtility.instance.OnDataAdded += HandleNewWorldEntries;
		WorldLoadUtility.instance.OnDataEndReached += HandleLastWorldReached;

		WorldLoadUtility.instance.BeginLoadingWorlds(false);
		DigDictator.instance.DisableGameControls();
		DigDictator.instance.HideWorldCube();

		// With an autosave the index stays at -1, so the autosave is the first page shown; without
		// one the first entry's first pass shows index 0.
		if (CubeDatabase.ins.IsAutoSaveExist)
		{
			Debug.LogWarning("-------- Set Auto Save Page");
		}
		else
		{
			currentWorldBrowserIndex = 0;
		}
		
		Debug.LogWarning("LoadWorldPanel Enable");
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

	public void LoadCurrentWorld()
	{
		DigDictator.instance.ShowWorldCube();
		// Index -1 is the autosave page, so it loads through CubeDatabase rather than from the
		// list.
		if (currentWorldBrowserIndex == -1)
		{
			CubeDatabase.ins.LoadAutoSave();
		}
		else
		{
			WorldLoadUtility.instance.LoadSelectedWorld(WorldLoadUtility.instance.worlds[currentWorldBrowserIndex]);
		}
		StopLoadingWorlds();
	}

	public void DeleteSelectedWorld()
	{
		// This only opens the confirmation; ConfirmWorldDelete performs the delete.
		deleteConfirmationPanel.SetActive(true);
	}

	public void ConfirmWorldDelete()
	{
		deleteConfirmationPanel.SetActive(false);
		WorldLoadUtility.instance.DeleteSelectedWorld(WorldLoadUtility.instance.worlds[currentWorldBrowserIndex]);
		currentWorldsCount = WorldLoadUtility.instance.worlds.Count;
		// If the index fell off the end, it is pulled onto the new last entry. With 4 worlds at
		// index 3, the count drops to 3 and the index becomes 2.
		currentWorldBrowserIndex = currentWorldBrowserIndex > currentWorldsCount - 1 ? currentWorldsCount - 1 : currentWorldBrowserIndex;
		SetWorldData(currentWorldBrowserIndex);
	}

	private void HandleNewWorldEntries()
	{
		if (firstPass)
		{
			// The first entry draws the page at the starting index (-1 with an autosave, otherwise
			// 0) and disables both arrows. ValidateList below then sets next from the index and
			// the new count.
			SetWorldData(currentWorldBrowserIndex);
			prevWorldButton.DisableButton();
			nextWorldButton.DisableButton();
			firstPass = false;
		}

		currentWorldsCount++;
		ValidateList();
	}

	public void ShowNextWorld()
	{
		currentWorldBrowserIndex++;
		// The index is clamped to the last received entry, and next is disabled there. Previous
		// and delete come on for any world page at index 0 or above.
		if (currentWorldBrowserIndex > currentWorldsCount - 1)
		{
			currentWorldBrowserIndex = currentWorldsCount - 1;
		}
		if (currentWorldBrowserIndex == currentWorldsCount - 1)
		{
			nextWorldButton.DisableButton();
		}
		if (currentWorldBrowserIndex > -1)
		{
			prevWorldButton.EnableButton();
			deleteButton.EnableButton();
		}
		SetWorldData(currentWorldBrowserIndex);
	}

	public void ShowPreviousWorld()
	{
		currentWorldBrowserIndex--;
		nextWorldButton.EnableButton();

		// The lower bound depends on the autosave: it is -1 when one exists, and delete is turned
		// off there; otherwise it is 0.
		if (CubeDatabase.ins.IsAutoSaveExist)
		{
			if (currentWorldBrowserIndex <= -1)
			{
				currentWorldBrowserIndex = -1;
				prevWorldButton.DisableButton();
				deleteButton.DisableButton();
			}
		}
		else
		{
			if (currentWorldBrowserIndex <= 0)
			{
				currentWorldBrowserIndex = 0;
				prevWorldButton.DisableButton();
			}
		}


		
		SetWorldData(currentWorldBrowserIndex);
	}

	private void ValidateList()
	{
		// Next stays on while the index is below the count, or once the end is reached. At index 2
		// with 2 entries it is off until OnDataEndReached.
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
		// Index -1 draws the autosave page from the inspector fields instead of the list.
		if (index > -1)
		{
			// LoadImage resizes the texture to the image, so the 0x0 size is replaced. The texture
			// made for the page before is destroyed.
			Destroy(shownThumbnail);
			Texture2D currentWorldThumbnail = shownThumbnail = new Texture2D(0, 0);

			Debug.LogWarning("WorldLoadUt " + WorldLoadUtility.instance.worlds.Count + "  currentWorldThumbnail " + currentWorldThumbnail);
			currentWorldThumbnail.LoadImage(WorldLoadUtility.instance.worlds[index].thumbnail);
			worldThumbnail.material.mainTexture = currentWorldThumbnail;
			if (WorldLoadUtility.instance.worlds[index].isDownloadWorld)
			{
				originIcon.sprite = downloadedWorld;
			}
			else
			{
				originIcon.sprite = localWorld;
			}
			autosaveText.SetActive(false);

			worldName.text = WorldLoadUtility.instance.worlds[index].name;
		}
		else
		{
			worldThumbnail.material.mainTexture = autosaveThumbnail;
			autosaveText.SetActive(true);
			worldName.text = autosaveName;
		}
		// The page number is 1-based, so the autosave page shows 0 and world index 2 shows 3.
		currentIndexDisplay.text = (currentWorldBrowserIndex + 1).ToString();
		totalIndexDisplay.text = currentWorldsCount.ToString();
	}

	private void HandleLastWorldReached()
	{
		reachedEndOfWorlds = true;
		// Redraws so the total shows the final count.
		SetWorldData(currentWorldBrowserIndex);
	}

	private void CleanWorldData()
	{
		WorldLoadUtility.instance.CleanLoadData();
		// Back to the autosave index for the next open; LoadWorlds moves it to 0 when there is no
		// autosave.
		currentWorldBrowserIndex = -1;
		currentWorldsCount = 0;
		reachedEndOfWorlds = false;
		firstPass = true;
	}
}
