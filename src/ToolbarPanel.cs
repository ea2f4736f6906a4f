using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The block picker: one selection button per cube type, blocks on one page and items on the other,
/// with a hover highlight and a selection highlight.
/// </summary>
public class ToolbarPanel : GazeUIPanel
{
	public enum PanelType { Blocks, Items }

	public Callback<PanelType> OnTabChange;

	public BlockSelectionButton buttonPrefab;
	public GameObject blocksPage;
	public GameObject itemsPage;
	public GameObject hoverHighlight;
	public Text hoverLabel;
	public GameObject selectionHighlight;
	public Text selectionLabel;

	/// <summary>
	/// Indexed by cube type.
	/// </summary>
	private List<BlockSelectionButton> blockButtons = new List<BlockSelectionButton>();

	/// <summary>
	/// Creates a button for each cube type: cube types on the blocks page, special ones on the items
	/// page.
	/// </summary>
	public override void Start()
	{
		base.Start();
		for (int i = 0; i < CubeDatabase.ins.miniCubeTypes.Length; i++)
		{
			MiniCubeTypes type = CubeDatabase.ins.miniCubeTypes[i];
			Transform page = type.objType == ObjTypeEnum.special ? itemsPage.transform : blocksPage.transform;
			BlockSelectionButton button = Instantiate(buttonPrefab, page);
			button.Initialize(type.sprit, i);
			blockButtons.Add(button);
		}
		CubeGenerator.ins.OnBlockTypeSwitch += ShowSelection;
	}

	public void UpdateHighlightPosition(int id, Transform buttonTransform, string label)
	{
		hoverHighlight.SetActive(true);
		hoverHighlight.transform.position = buttonTransform.position;
		hoverLabel.text = label;
	}

	public void HideHoverHighlight()
	{
		hoverHighlight.SetActive(false);
	}

	/// <summary>
	/// Picking a type also switches the input back to building.
	/// </summary>
	public void MakeBlockSelection(int id, Transform buttonTransform, string label)
	{
		CubeGenerator.ins.SetCubeType(id);
		DigDictator.instance.SetInputCommand(InputCommand.BUILD);
	}

	/// <summary>
	/// The selection highlight follows the cube type, whoever sets it.
	/// </summary>
	private void ShowSelection(int id)
	{
		selectionHighlight.SetActive(true);
		selectionHighlight.transform.position = blockButtons[id].transform.position;
		selectionLabel.text = blockButtons[id].name;
	}

	public void EnableBlock(int id)
	{
		blockButtons[id].EnableButton();
	}

	public void DisableBlock(int id)
	{
		blockButtons[id].DisableButton();
	}

	public void EnableAllBlocks()
	{
		foreach (BlockSelectionButton button in blockButtons)
		{
			button.EnableButton();
		}
	}

	public void DisableAllBlocks()
	{
		foreach (BlockSelectionButton button in blockButtons)
		{
			button.DisableButton();
		}
	}

	/// <summary>
	/// 0 shows the blocks page, 1 the items page.
	/// </summary>
	public void ActivatePanel(int index)
	{
		blocksPage.SetActive(index == (int)PanelType.Blocks);
		itemsPage.SetActive(index == (int)PanelType.Items);

		if (OnTabChange != null)
			OnTabChange((PanelType)index);
	}
}
