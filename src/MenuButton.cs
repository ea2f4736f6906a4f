using UnityEngine;

/// <summary>
/// Used for the Pet Menu Animator script
/// </summary>
[System.Serializable]
public class MenuButton
{
    /// <summary>
    /// Plain serializable data with no behaviour of its own.
    /// </summary>
    public Transform button;
    public bool useFixedPosition;
    public int targetPosition;

    /// <summary>
    /// Fixed positioning is off unless asked for.
    /// </summary>
    public MenuButton(Transform buttonTransform, int targetPos, bool shouldUseFixedPosition = false)
    {
        button = buttonTransform;
        targetPosition = targetPos;
        useFixedPosition = shouldUseFixedPosition;
    }
}
