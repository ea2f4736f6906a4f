/*
 * Keeps the list of saved worlds handed in one at a time by the database loader, raising
 * OnDataAdded for each world and OnDataEndReached when the end marker arrives. One instance is
 * kept as the static singleton. The UI methods hide or show the toolbar and start, stop, load or
 * delete worlds through CubeDatabase.
 */
using System.Collections.Generic;
using UnityEngine;
using EllatecDigCubeDatabase;


public class WorldLoadUtility : MonoBehaviour {
	public delegate void WorldDataEvent();
	public event WorldDataEvent OnDataAdded;
	public event WorldDataEvent OnDataEndReached;


	public static WorldLoadUtility instance;
	/// <summary>
	/// A world with this name and an empty thumbnail marks the end of the list and is never stored.
	/// </summary>
	public const string WORLD_TERMINATION_STRING = "####";
	private bool endOfWorldListReached;


	[SerializeField]
	public List<WorldDescription> worlds = new List<WorldDescription>();
	

	void Awake() {
		if (instance == null) {
			instance = this;
		} else if(instance != this){
			DestroyImmediate(this.gameObject);
		}
	}
	
	#region UI BASED FUNCTIONS
	public void BeginLoadingWorlds(bool hideDownloadedWorlds = false) {
		DigUIManager.instance.HideToolbar();
		CubeDatabase.ins.StartLoadAllMyWorlds(hideDownloadedWorlds);
	}
	
	public void StopLoadingWorlds() {
		DigUIManager.instance.ShowToolbar();
		CubeDatabase.ins.StopLoadAllMyWorlds();
	}

	public void CleanLoadData() {
		worlds.Clear();
		endOfWorldListReached = false;
	}

	public void LoadSelectedWorld(WorldDescription world) {
		Debug.Log("Loading Selected World");
		CubeDatabase.ins.LoadSavedWorld (world);
    }

	/// <summary>
	/// Removes the entry from the local list, then deletes the saved world by its full name.
	/// </summary>
	public void DeleteSelectedWorld(WorldDescription world) {
		worlds.Remove(world);
		CubeDatabase.ins.DeleteWorld (world.fullName);
	}
	#endregion
	
	#region INTERNAL UTILITY FUNCTIONS
	public void AddWorld(WorldDescription world) {
		if (ValidateWorldData(world)) {
			worlds.Add (world);
			if (OnDataAdded != null) {
				OnDataAdded ();
			}
		} else if (OnDataEndReached != null) {
			OnDataEndReached ();
        }
    }

	private bool ValidateWorldData(WorldDescription world) {
		// Both conditions must hold; a world with this name that has a thumbnail is stored as a
		// normal world.
		if (world.name.Equals (WORLD_TERMINATION_STRING) && world.thumbnail.Length == 0) {
			endOfWorldListReached = true;
			return false;
        }
        return true;
    }
	#endregion


	#region WORLD SHARING
	public void ShareWorld(WorldDescription world) {
    }
	#endregion
}

#region UNITY VERSION OF A WORLD HOLDER
[System.Serializable]
public class WorldDescription{
    public string name;
	public string fullName;
    public byte[] thumbnail;
    public bool isDownloadWorld;
}
#endregion
