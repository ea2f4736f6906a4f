using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is on an Image; toggles between sprites when toggling button is called.
/// Sprite objects are public and don't need to be equal (use .color for color), but will 
/// be best visuals if they're the same size.
/// </summary>
[RequireComponent(typeof(Image))]
public class ToggleSprite : MonoBehaviour
{

    /// <summary>
    /// Either sprite may be null, which clears the Image's sprite.
    /// </summary>
    public Sprite onSprite;
    public Sprite offSprite;

    /// <summary>
    /// Changing isOn alone does not repaint; only SetState and ToggleSpriteVisuals assign the
    /// sprite.
    /// </summary>
    public bool isOn = false;


    /// <summary>
    /// Set the current sprite to either the on or off variant of 
    /// the custom sprite. 
    /// </summary>
    public void SetState(bool isOnTP)
    {
        isOn = isOnTP;
        // RequireComponent guarantees the Image exists.
        GetComponent<Image>().sprite = isOn ? onSprite : offSprite;
    }

    /// <summary>
    /// Toggle between on and off sprite.
    /// Can also set this from other public scripts.
    /// </summary>
    public void ToggleSpriteVisuals()
    {
        isOn = !isOn;
        GetComponent<Image>().sprite = isOn ? onSprite : offSprite;
    }

}
