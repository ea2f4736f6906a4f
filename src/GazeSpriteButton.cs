using UnityEngine;

/// <summary>
/// A basic implementation of a sprite button that uses a single set of sprites.
/// </summary>
public class GazeSpriteButton : BasicSpriteButton
{
    public SpriteSet sprite;

    /// <summary>
    /// The set must be active before base Start, whose Enable or Disable call paints it.
    /// </summary>
    public override void Start()
    {
        SetActiveSpriteSet(sprite); //Manually assign before the base Start()
        base.Start();
    }


    public override void OnValidate()
    {
        SetActiveSpriteSet(sprite); //Manually assign before the base Start()
        base.OnValidate();
    }
}
