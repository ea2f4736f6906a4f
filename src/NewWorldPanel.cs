/*
 * Adds nothing to GazeUIPanel, so this panel keeps the base behaviour unchanged.
 */
using UnityEngine;

public class NewWorldPanel : GazeUIPanel
{
}
