using UnityEngine;

/// <summary>
/// Used for BasicSpriteButton and subclasses (GazeSpriteButton, GazeToggleSprite)
/// </summary>
[System.Serializable]
public class SpriteSet
{
    /// <summary>
    /// A null sprite leaves the image's current sprite in place.
    /// </summary>
    public Sprite defaultState;
    public Sprite hoverState;
    public Sprite downState;
    public Sprite disabledState;

    /// <summary>
    /// Colours default to white so a set with only sprites leaves the image untinted.
    /// </summary>
    public Color defaultColor = Color.white;
    public Color hoverColor = Color.white;
    public Color downColor = Color.white;
    public Color disabledColor = Color.white;

}
