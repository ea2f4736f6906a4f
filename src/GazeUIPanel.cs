/*
 * Base class for the gaze-driven panels. On Awake it collects every BasicSpriteButton below it and
 * registers itself with DigUIManager. TurnOn and TurnOff set isActive, show or hide the first
 * child, and raise OnPanelActivate or OnPanelDeactivate; subclasses override these virtual hooks.
 */
using DigCore;
using System.Collections.Generic;
using UnityEngine;

public class GazeUIPanel : MonoBehaviour
{
    [HideInInspector] public bool isActive;
    [SerializeField] public List<BasicSpriteButton> buttonList = new List<BasicSpriteButton>();

    public Callback<GazeUIPanel> OnPanelActivate;
    public Callback<GazeUIPanel> OnPanelDeactivate;

    public virtual void Awake()
    {
        // Passing true includes inactive children, so buttons on hidden content are listed too.
        // They are appended to whatever buttonList already holds.
        BasicSpriteButton[] result = GetComponentsInChildren<BasicSpriteButton>(true);
        foreach (BasicSpriteButton resultButton in result)
        {
            buttonList.Add(resultButton);
        }

        DigUIManager.instance.RegisterPanel(this);   
    }

    public virtual void Start()
    {
    }

    public virtual void ResetButtonState(BasicSpriteButton button)
    {
        // Buttons flagged as default-disabled are disabled here, and all others enabled.
        if (button.isDefaultDisabled)
        {
            DisableBlock(button);
        }
        else
        {
            EnableBlock(button);
        }
    }

    public virtual void EnableBlock(BasicSpriteButton button)
    {
        button.EnableButton();
    }

    public virtual void DisableBlock(BasicSpriteButton button)
    {
        button.DisableButton();
    }

	public virtual void TurnOn()
    {
        isActive = true;
        // Only the first child is shown or hidden, and the panel's own GameObject is left as it
        // is. The panel therefore needs at least one child.
        transform.GetChild(0).gameObject.SetActive(true);

        if (OnPanelActivate != null)
            OnPanelActivate(this);
    }

    public virtual void TurnOff()
    {
        isActive = false;
        transform.GetChild(0).gameObject.SetActive(false);

        if (OnPanelDeactivate != null)
            OnPanelDeactivate(this);
    }
}
