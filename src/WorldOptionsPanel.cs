/// <summary>
/// New, save, load, share and browse; save and load are disabled while a save runs.
/// </summary>
public class WorldOptionsPanel : GazeUIPanel
{
	public BasicSpriteButton saveButton;
	public BasicSpriteButton loadButton;

	public void DisableSaveLoad()
	{
		saveButton.DisableButton();
		loadButton.DisableButton();
	}

	public void EnableSaveLoad()
	{
		saveButton.EnableButton();
		loadButton.EnableButton();
	}
}
