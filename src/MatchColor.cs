using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to match a given image's color to what a button's color is.
/// </summary>
public class MatchColor : MonoBehaviour
{
    /// <summary>
    /// Copies the button's colour block as configured, not its live hover or pressed tint, so call
    /// MatchBtnColor again after interactable changes.
    /// </summary>
    public Button refObj;
    public Graphic setObj; //Works for both images and text 

    public void MatchBtnColor()
    {
        //This checks to see if it's supposed to be disabled or not
        setObj.color = refObj.interactable ? refObj.colors.normalColor : refObj.colors.disabledColor;
    }
}
