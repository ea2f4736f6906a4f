/// <summary>
/// The side menu; its toggles are reset to their off look when a setting closes the menus.
/// </summary>
public class UserToolbarPanel : GazeUIPanel
{
	public GazeToggleSprite toolboxButton;
	public GazeToggleSprite worldOptionsButton;
	public GazeToggleSprite settingsButton;
}
