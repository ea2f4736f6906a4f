/*
 * Shows or hides the snapshot helper and passes saving to DigUIManager. TurnOn and TurnOff are
 * overridden to do nothing.
 */
using UnityEngine;

public class SaveWorldPanel : GazeUIPanel
{
	public GameObject snapshotVisualHelper;

	public override void TurnOn()
	{
	}

	public override void TurnOff()
	{
	}

	public void ShowSnapshotHelper()
	{
		snapshotVisualHelper.SetActive(true);
	}

	public void HideSnapshotHelper()
	{
		snapshotVisualHelper.SetActive(false);
	}

	public void SaveWorld()
	{
		DigUIManager.instance.SaveWorld();
	}
}
