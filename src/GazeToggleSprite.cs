using UnityEngine;

/// <summary>
/// A basic implementation of a sprite button that uses one of two sprites.
/// </summary>
public class GazeToggleSprite : BasicSpriteButton
{
    public SpriteSet onSpriteSet;
    public SpriteSet offSpriteSet;

    public bool isOn = false;

    /// <summary>
    /// Picks the set for the starting isOn value before base Start paints it.
    /// </summary>
    public override void Start()
	{
        if (isOn)
        {
            SetActiveSpriteSet(onSpriteSet); //Manually assign before the base Start()
        } else
		{
            SetActiveSpriteSet(offSpriteSet); //Manually assign before the base Start()
        }
        base.Start();
    }

    public override void OnValidate()
    {
        if (isOn)
        {
            SetActiveSpriteSet(onSpriteSet); //Manually assign before the base Start()
        }
        else
        {
            SetActiveSpriteSet(offSpriteSet); //Manually assign before the base Start()
        }
        base.OnValidate();
    }

    public override void OnGazeTrigger()
	{
        // Swaps sets before the base call so the pressed sprite and colour come from the newly
        // active set.
        ToggleSpriteVisuals();

        base.OnGazeTrigger();
    }

    /// <summary>
    /// Sets state from outside and repaints straight away, keeping the current disabled state.
    /// </summary>
    public void SetSpriteVisuals(bool shouldBeOn)
	{
        isOn = shouldBeOn;
        if (isOn)
        {
            SetActiveSpriteSet(onSpriteSet);
        }
        else
        {
            SetActiveSpriteSet(offSpriteSet); 
        }

        if (isDisabled)
        {
            DisableButton();
        }
        else
        {
            EnableButton();
        }
    }

    /// <summary>
    /// Only swaps the set; the next visual event paints it.
    /// </summary>
    private void ToggleSpriteVisuals()
	{
        isOn = !isOn;
        if (isOn)
        {
            SetActiveSpriteSet(onSpriteSet); 
        }
        else
        {
            SetActiveSpriteSet(offSpriteSet);
        }
    }
}
