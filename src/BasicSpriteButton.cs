using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A basic implementation of a sprite button.
/// inherits from basic gaze button, and on top of the basic gaze button stuff, 
/// this game object will have the following added:
/// 	In order for colliders to work with canvas images, need to set canvas to world 
/// 	Add a BoxCollider -> set to cover only the button itself so booleans won't trigger incorrectly
/// </summary>
public class BasicSpriteButton : BasicGazeButton
{
    /// <summary>
    /// The image is looked up on this object, not assigned.
    /// </summary>
    Image image;
    BoxCollider collider;

    public bool isDisabled;
    /// <summary>
    /// Can stay null, in which case state changes skip all visuals.
    /// </summary>
    SpriteSet activeSprite;
    [HideInInspector]
    public bool isDefaultDisabled;

    private bool isGazing;


    public virtual void Start()
    {
        //Automatically get the image component 
        if (image == null)
        {
            image = gameObject.GetComponent<Image>();
        }

        //If the box collider isn't assigned, try to get it and auto-enable
        if (collider == null)
        {
            collider = gameObject.GetComponent<BoxCollider>();
        }

        // Taken before Disable or Enable runs, so it holds the authored state.
        isDefaultDisabled = isDisabled;

        //Set to false initially and also check current 
        if (isDisabled)
		{
            DisableButton();
        } else
		{
            EnableButton();
		}
    }

    /// <summary>
    /// Runs in the editor when inspector values change, so the chosen state is previewed without
    /// entering play mode.
    /// </summary>
    public virtual void OnValidate()
    {
        //Automatically get the image component 
        if (image == null)
        {
            image = gameObject.GetComponent<Image>();
        }

        //If the box collider isn't assigned, try to get it and auto-enable
        if (collider == null)
        {
            collider = gameObject.GetComponent<BoxCollider>();
        }

        //Set to false initially and also check current 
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
    /// Visual indicator that the button is being targeted 
    /// </summary>
    public override void OnGazeEnter()
    {
        // Returns before isGazing is set, so gaze that starts while disabled is never remembered.
        if (isDisabled)
        {
            return;
        }
        isGazing = true;

        if (activeSprite != null && image != null)
        {
            if (activeSprite.hoverState != null)
            {
                image.sprite = activeSprite.hoverState;
            }
            image.color = activeSprite.hoverColor;
        }

        // Base listeners fire after the visuals change, so they see the final look.
        base.OnGazeEnter(); // Call the base event AFTER we do everything else...
    }

    /// <summary>
    /// Visual indicator that the button is not being targeted 
    /// </summary>
    public override void OnGazeExit()
    {
        // A button disabled mid-gaze still passes here, clearing isGazing and showing the disabled
        // look.
        if (!isGazing && isDisabled)
        {
            return;
        }

        isGazing = false;

        if(activeSprite != null && image != null)
		{
            if (isDisabled)
            {
                if (activeSprite.disabledState != null)
                {
                    image.sprite = activeSprite.disabledState;
                }
                image.color = activeSprite.disabledColor;
            }
            else if (activeSprite != null && activeSprite.defaultState != null)
            {
                image.sprite = activeSprite.defaultState;
                image.color = activeSprite.defaultColor;
            }
        }

        base.OnGazeExit(); // Call the base event AFTER we do everything else...
    }

    /// <summary>
    /// Visual indicator that the button was tapped / if we do full
    /// touch screen as well, this works for that 
    /// </summary>
    public override void OnGazeTrigger()
    {
        if (isDisabled)
        {
            return;
        }
        if (activeSprite != null && image != null)
        {
            if (activeSprite.downState != null)
            {
                image.sprite = activeSprite.downState;
            }
            image.color = activeSprite.downColor;
        }

        base.OnGazeTrigger(); // Call the base event AFTER we do everything else...
    }

    public override void OnGazeTriggerEnd()
    {
        if (isDisabled)
        {
            return;
        }

        if (activeSprite != null && image != null)
        {
            // If the gaze is still on the button, return to hover; otherwise return to default.
            if (isGazing && activeSprite.hoverState != null)
            {
                image.sprite = activeSprite.hoverState;
            }
            else if (activeSprite.defaultState != null)
            {
                image.sprite = activeSprite.defaultState; //Go back to default
            }

            // Colour follows the sprite rule; with no default sprite and no gaze, the colour is
            // left as it was.
            if (isGazing && activeSprite.hoverState != null)
			{
                image.color = activeSprite.hoverColor;
            } else if (activeSprite.defaultState != null)
			{
                image.color = activeSprite.defaultColor;
            }
        }

        base.OnGazeTriggerEnd(); // Call the base event AFTER we do everything else...
    }

    /// <summary>
    /// Used for toggle buttons 
    /// </summary>
    /// <param name="spriteSet"></param>
    public void SetActiveSpriteSet(SpriteSet spriteSet)
	{
        // Does not repaint; call EnableButton or DisableButton afterwards to show the new set.
        activeSprite = spriteSet;
	}

    public void DisableButton()
	{
        isDisabled = true;
        if(collider != null)
		{
            // The collider is turned off so gaze raycasts stop hitting a disabled button.
            collider.enabled = false;
		}

        if(activeSprite != null)
		{
            if(activeSprite.disabledState != null)
			{
                image.sprite = activeSprite.disabledState;
            }
            image.color = activeSprite.disabledColor;
        }
    }

    public void EnableButton()
    {
        isDisabled = false;
        if (collider != null)
        {
            collider.enabled = true;
        }

        if (activeSprite != null)
        {
            if (activeSprite.defaultState != null)
            {
                image.sprite = activeSprite.defaultState;
            }
            image.color = activeSprite.defaultColor;
        }
    }
}
