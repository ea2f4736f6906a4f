/*
 * Keeps the in-memory list of placed mini cubes, and saves and loads it as lzip-compressed JSON
 * under the persistent data path. Each named world is stored in the user folder as a .data file
 * plus a .thumb file. An autosave file sits one level above that folder and is rewritten after
 * every tenth change. File reads and writes run on worker threads, while main-thread coroutines
 * wait on done flags and then rebuild the scene through CubeGenerator or pass thumbnails to
 * WorldLoadUtility. The path fields are filled in Start, so saves and loads rely on it having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Threading;
using MergeCube;

#region CLASS_FOR_SAVING_LOADING
/// <summary>
/// Wraps the cube list in an object, because JsonUtility cannot serialize a bare list at the top
/// level.
/// </summary>
[System.Serializable]
public class MiniCubes
{
	public List<MiniCubeInfoStruct> miniCubeInfos;
}

/// <summary>
/// One entry of miniCubeTypes; its position in that array is the type index that AudioManager and
/// CubeBreakParticalControl receive.
/// </summary>
[System.Serializable]
public class MiniCubeTypes{
	public Material mat;
	public Sprite sprit;
	
	public bool isTransparent = false;
	public AudioClip destroySound;
	public AudioClip spawnSound;
	
	public Transform prefab = null;
	public ObjTypeEnum objType = ObjTypeEnum.miniCube;
	public bool isJumpable = false;
	public string key;
}


#endregion
public class CubeDatabase : MonoBehaviour {

	/// <summary>
	/// Uses the signed-in account's ID when it is not empty, otherwise the device identifier.
	/// </summary>
	public string UID
	{
		get
		{
			if (MergeUserAccount.instance.UserID != string.Empty)
				return MergeUserAccount.instance.UserID;
			return SystemInfo.deviceUniqueIdentifier;
		}
	}
	[HideInInspector]
	public float destroyTimeLength = 0.2f;
	[HideInInspector]
	public MiniCubes miniCubes = new MiniCubes();


	static	CubeDatabase	s_ins;
	
	public MiniCubeTypes[] miniCubeTypes;
	public Mesh[] miniCubeMeshs;

	public Transform CubeBreakingParticles;

	/// <summary>
	/// Counts changes since the last autosave; MiniCubeChange resets it to 0 when it reaches 10.
	/// </summary>
	private int miniCubeChangeCount = 0;

	private string persistentDataPath = string.Empty;
	[HideInInspector]
	public string userDataPath = string.Empty;

	private WorldDescription lastLoadedWorld = new WorldDescription();

	/// <summary>
	/// Called with true when a load starts, and with false once the loaded cubes have been
	/// generated.
	/// </summary>
	public Callback<bool> dataSaveLoadStateChange = null;
	public bool isDoingSaveLoad = false;

	/// <summary>
	/// Set while an autosave thread runs, so a second autosave does not write the same file at the
	/// same time.
	/// </summary>
	private bool isAutoSaving = false;
	/// <summary>
	/// Cleared at the start of SaveWorldProcess and set by any SaveFileThread that fails, including
	/// autosave threads.
	/// </summary>
	private bool isSaveFailed = false;
	/// <summary>
	/// When true, LoadAllMyWorldsProcess skips downloaded worlds, whose names contain '#'.
	/// </summary>
	private bool isShareWorldAction = false;

	#region UNITY_FUNCTION

	void Awake(){
		s_ins = this;
	}
	
	//Properties
	public static CubeDatabase ins{
		get {
			return s_ins;
		}
	}

	public WorldDescription LastLoadedWorld
	{
		get 
		{
			return lastLoadedWorld;
		}
	}

	void Start()
	{
		persistentDataPath = Application.persistentDataPath;

		// Creates the user folder on first run, because DirectoryInfo.GetFiles on a missing folder
		// throws.
		if (!System.IO.Directory.Exists(persistentDataPath + "/user/"))
		{
			System.IO.Directory.CreateDirectory(persistentDataPath + "/user/");
		}
		userDataPath = persistentDataPath + "/user/";

		// Spreads 0.2 seconds across the meshes: 4 meshes give 0.05 each.
		destroyTimeLength = 0.2f / ins.miniCubeMeshs.Length;
	}
	#endregion


	#region CUBE_PROCESS_FUNCTION
	public void AddMiniCube(MiniCubeInfoStruct miniCubeTp)
	{
		miniCubes.miniCubeInfos.Add(miniCubeTp);
	}

	public void RemoveMiniCube(MiniCubeInfoStruct miniCubeTp)
	{
		miniCubes.miniCubeInfos.Remove(miniCubeTp);
	}

	[ContextMenu("ClearCube")]
	public void ClearCurrentCube()
	{
		// Forgets the previously loaded world as well as the cubes.
		lastLoadedWorld = new WorldDescription();
		KillAllCubes();
	}

	void KillAllCubes()
	{
		// Destroy takes effect only at the end of the frame, so childCount does not drop during
		// this loop and indexing by i visits every child. This is also why KillOldCubeAndBuildNew
		// waits before building.
		miniCubes.miniCubeInfos.Clear();
		
		for (int i = 0; i < CubeGenerator.ins.userWorldRoot.childCount; i++)
		{
			Destroy(CubeGenerator.ins.userWorldRoot.GetChild(i).gameObject);
		}
	}

	#endregion

	#region SAVE_LOAD_FUNCTION_FOR_SINGLE_WORLD


	#region UserWorldData
	public bool IsNameExist(string nameTp)
	{
		Debug.LogWarning("IsNameExist");
		System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(persistentDataPath + "/user/");
		System.IO.FileInfo[] fileInfo = info.GetFiles("*.data");

		foreach (System.IO.FileInfo tp in fileInfo)
		{
			// The == comparison is exact and case-sensitive, and only .data files are checked.
			if (tp.Name == nameTp + ".data")
				return true;
		}

		return false;
	}

	private int NextUntitledIndex()
	{
		// Returns the stored counter and saves counter+1. GetInt gives 0 for a missing key, so the
		// first untitled world gets 0 and the next gets 1.
		int currentIndex = PlayerPrefs.GetInt("UntitledIndex");
		PlayerPrefs.SetInt("UntitledIndex", currentIndex+1);
		PlayerPrefs.Save();
		return currentIndex;
	}
	#endregion

	#region AutoSave
	public void MiniCubeChange()
	{
		miniCubeChangeCount++;

		// Calls 1 to 9 only count; the tenth call resets the counter and saves.
		if (miniCubeChangeCount >= 10)
		{
			miniCubeChangeCount = 0;
			AutoSave();
		}
	}

	void AutoSave()
	{
		Debug.LogWarning(System.DateTime.Now.ToString() + " - AutoSave");
		if (!isAutoSaving)
		{
			isAutoSaving = true;
			// The JSON is built here on the main thread, so the worker only compresses and writes
			// bytes.
			StartCoroutine(AutoSaveProcess("/AutoSave.data", System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(miniCubes))));
		}
		else{
			// The skipped save is not retried, and the counter was already reset, so the next
			// attempt comes after ten more changes.
			Debug.LogError(System.DateTime.Now.ToString() + " - Last AutoSave still in process, Error!");
		}
	}

	public bool IsAutoSaveExist
	{
		get 
		{
			return System.IO.File.Exists(persistentDataPath + "/AutoSave.data") ; 
		}
	}

	public void LoadAutoSave()
	{
		LoadCubeData("/AutoSave.data");
	}
	#endregion

	#region Save
	IEnumerator AutoSaveProcess(string pathTp, byte[] dataTp)
	{
		bool isThreadDone = false;

		Thread SaveThread = new Thread(() =>
		                               {
											// The lambda captures the local isThreadDone, so the
											// value the worker writes through out is the one
											// WaitUntil polls.
											SaveFileThread(pathTp, dataTp, out isThreadDone);
		                               });

		SaveThread.Start();

		yield return new WaitUntil(()=>isThreadDone);
		// Cleared once the write ends, whether it succeeded or failed.
		isAutoSaving = false;
		yield return null;
	}


	/// <summary>
	/// isSavingDone is set even after a failure, so waiting coroutines always resume; a failure is
	/// logged and marks isSaveFailed.
	/// </summary>
	void SaveFileThread(string pathTp, byte[] dataTp, out bool isSavingDone)
	{
		try{
			byte[] compressed = lzip.compressBuffer(dataTp, 5);
			System.IO.File.WriteAllBytes(persistentDataPath + pathTp, compressed);
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Saving Error. " + ex);
			isSaveFailed = true;
		}

		isSavingDone = true;
	}

	public void SaveWorld(string nameTp, byte[] thumbnailTp)
	{
		if (nameTp == string.Empty)
		{
			// The first save with an empty name becomes UNTITLED_0, the next UNTITLED_1.
			nameTp = "UNTITLED_" + NextUntitledIndex().ToString();
		}
		StartCoroutine(SaveWorldProcess(nameTp, thumbnailTp));

	}

	IEnumerator SaveWorldProcess(string nameTp, byte[] thumbnailTp)
	{
		bool isImageDone = false;
		bool isCubeDone = false;
		// Serialized here, on the main thread, so blocks changed while the worker writes can't
		// disturb it.
		byte[] cubeData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(miniCubes));
		// Reset so that only failures from the threads started below, or from a concurrent
		// autosave, stop the success path.
		isSaveFailed = false;
		
		// The data file and the thumbnail are written by two threads in parallel, each with its
		// own done flag.
		Thread SaveThread = new Thread(() =>
		                               {
											SaveFileThread("/user/" + nameTp + ".data", cubeData
		                                                	, out isCubeDone);
		                               });
		
		SaveThread.Start();
		
		SaveThread = new Thread(() =>
		                        {
									SaveFileThread("/user/" + nameTp + ".thumb", thumbnailTp, out isImageDone);
		                        }
		                        );
		
		SaveThread.Start();

		// Waits for both writes; if either failed, the analytics events are skipped.
		yield return new WaitUntil(()=>(isImageDone && isCubeDone));
		if (isSaveFailed)
			yield break;
		
		Debug.LogWarning("Save Done");

		Firebase.Analytics.FirebaseAnalytics.LogEvent("UserSavedWorld");
		UnityEngine.Analytics.Analytics.CustomEvent("UserSavedWorld");
		yield return null;
	}

	public bool AnySavedData()
	{
		System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(persistentDataPath + "/user/");
		// Counts thumbnails, so a world with a .data file but no .thumb file is not counted.
		System.IO.FileInfo[] fileInfo = info.GetFiles("*.thumb");
		return fileInfo.Length > 0;
	}
	#endregion

	#region Load

	public void LoadSavedWorld(WorldDescription world)
	{
		lastLoadedWorld = world;
		LoadCubeData("/user/" + world.fullName + ".data");
	}

	public void DirectLoadOnlineWorld(string worldName, string worldID, byte[] thumb)
	{
		WorldDescription world = new WorldDescription();
		world.name = worldName;
		// Downloaded worlds are stored as name#ID: the name Castle with ID 42 becomes
		// Castle#42.data.
		world.fullName = worldName + "#" + worldID;
		world.isDownloadWorld = true;
		world.thumbnail = thumb;
		lastLoadedWorld = world;
		LoadCubeData("/user/" + world.fullName + ".data");
	}
	void LoadCubeData(string pathTp)
	{
		// Signals that a load has started; the matching false comes from LoadCubeDataProcess, even
		// when the read fails.
		SaveLoadStateChange(true);
		StartCoroutine(KillOldCubeAndBuildNew(pathTp));
	}

	IEnumerator KillOldCubeAndBuildNew(string pathTp)
	{
		KillAllCubes();
		//wait for unity to kill object enough, or loaded objects will be killed too cause conflict name
		Debug.LogWarning("KillOldCubeAndBuildNew in CubeDatabase");
		// A fixed-update wait outlasts the current frame, which is when the Destroy calls from
		// KillAllCubes take effect.
		yield return new WaitForFixedUpdate();
		StartCoroutine(LoadCubeDataProcess(pathTp));
	}

	IEnumerator LoadCubeDataProcess(string pathTp)
	{
		bool isLoadingDone = false;
		byte[] loadedData = new byte[0];

		Thread LoadThread = new Thread(() =>
		                               {
											ReadFileThread(pathTp, out loadedData, out isLoadingDone);
		                               });
		
		LoadThread.Start();
		
		yield return new WaitUntil(()=> isLoadingDone);


		Debug.LogWarning("miniCubes = Json");
		// A world that could not be read keeps the list KillAllCubes emptied.
		if (loadedData.Length > 0)
			miniCubes = JsonUtility.FromJson<MiniCubes>(System.Text.Encoding.UTF8.GetString(loadedData));
		
		// Builds from whatever miniCubes holds now, so a failed read gives an empty scene.
		CubeGenerator.ins.GenerateLoadedCube();
		SaveLoadStateChange(false);
		yield return null;
	}

	/// <summary>
	/// If reading or decompressing fails, the data is an empty buffer and the done flag is still
	/// set.
	/// </summary>
	void ReadFileThread(string pathTp, out byte[] loadedDataTp, out bool isLoadingDoneTp)
	{
		Debug.Log("Start Thread Loading");
		byte[] readData = new byte[0];
		try{
			readData = lzip.decompressBuffer(System.IO.File.ReadAllBytes(persistentDataPath + pathTp));
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Loading Error. " + ex);
		}
		loadedDataTp = readData;
		isLoadingDoneTp = true;
		Debug.Log("Loading Thread Done");
	}

	public void StartLoadAllMyWorlds(bool isShareWorldLoad = false)
    {
        // The coroutine is started by name with no argument, so the flag reaches it through this
        // field.
        isShareWorldAction = isShareWorldLoad;
		// Starting it by name is what lets StopLoadAllMyWorlds end it with StopCoroutine(string).
		StartCoroutine("LoadAllMyWorldsProcess");
	}

	public void StopLoadAllMyWorlds()
	{
		StopCoroutine("LoadAllMyWorldsProcess");
	}

	IEnumerator LoadAllMyWorldsProcess()
	{
		Debug.LogWarning("Start Load All");
		System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(persistentDataPath + "/user/");
		// Worlds are found through their .thumb files. ReadFileThread undoes the save-time
		// compression, so each thumbnail holds the bytes that were passed to SaveWorld.
		System.IO.FileInfo[] fileInfo = info.GetFiles("*.thumb");
		foreach (System.IO.FileInfo tp in fileInfo)
		{
            if(isShareWorldAction && tp.Name.Contains("#"))
            {
                continue;
            }
            
            Debug.Log("Loading - " + tp.Name);
			bool isThumbDone = false;
			byte[] loadedData = new byte[0];
			
			Thread LoadThread = new Thread(() =>
			                               {
												ReadFileThread("/user/" + tp.Name, out loadedData, out isThumbDone);
			                               });
			
			LoadThread.Start();
			
			// Files are read one at a time, because the loop waits for each thread before starting
			// the next.
			yield return new WaitUntil(()=> isThumbDone);

			Debug.Log("Start Try Send World Data");
			WorldDescription aWorld = new WorldDescription();
			// Castle#42.thumb gives fullName Castle#42, name Castle and isDownloadWorld true;
			// MyWorld.thumb gives MyWorld, MyWorld and false.
			aWorld.fullName = tp.Name.Replace(".thumb", string.Empty);
			aWorld.name = aWorld.fullName.Split('#')[0];
			aWorld.thumbnail = loadedData;
			aWorld.isDownloadWorld = aWorld.fullName.Contains("#");
			WorldLoadUtility.instance.AddWorld(aWorld);
		}


		// The entry named with the termination string marks the end of the list for
		// WorldLoadUtility. It is added only when the loop runs to the end, not after
		// StopLoadAllMyWorlds.
		WorldDescription endWorld = new WorldDescription();
		endWorld.name = WorldLoadUtility.WORLD_TERMINATION_STRING;
		endWorld.thumbnail = new byte[0];
		WorldLoadUtility.instance.AddWorld(endWorld);

		yield return null;
	}
	#endregion

	#endregion

	#region GENERAL_FUNCTION

	public void DeleteWorld(string fullName)
	{
		Debug.LogWarning("Delete " + fullName);
		// Each delete gets its own try, so a failure on the thumbnail still lets the data file be
		// deleted. File.Delete does nothing when the file does not exist.
		try{
		System.IO.File.Delete(persistentDataPath + "/user/" + fullName + ".thumb");
		} catch { Debug.LogError("Delete " + fullName + ".thumb fail"); }
		try{
		System.IO.File.Delete(persistentDataPath + "/user/" + fullName + ".data");
		} catch { Debug.LogError("Delete " + fullName + ".data fail"); }
	}

	public void ClearDB()
	{
		Debug.LogWarning("ClearDB");
		System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(persistentDataPath + "/user/");
		System.IO.FileInfo[] fileInfo = info.GetFiles("*.*");
		foreach (System.IO.FileInfo tp in fileInfo)
		{
			// Matches substrings anywhere in the name, so any file in the user folder whose name
			// contains thumb or data is removed, not only files with those extensions.
			if(tp.Name.Contains("thumb") || tp.Name.Contains("data"))
				tp.Delete();
		}
	}

	void SaveLoadStateChange(bool isSavingLoading)
	{
		isDoingSaveLoad = isSavingLoading;
		if (dataSaveLoadStateChange != null)
		{
			dataSaveLoadStateChange(isSavingLoading);
		}
	}

	public bool IsWorldShared(string worldName)
	{
		// GetInt returns 0 for a missing key, so a world that was never recorded counts as not
		// shared.
		return PlayerPrefs.GetInt("Shared_" + worldName ) == 1;
	}

	public void RecordWorldShared(string worldName)
	{
		PlayerPrefs.SetInt("Shared_" + worldName, 1);
		PlayerPrefs.Save();
	}

	public Texture2D DecompressThumb (byte[] thumbZipped)
	{
		// LoadImage resizes the texture to the decoded image, so the starting 0x0 size is
		// replaced.
		Texture2D toReturn = new Texture2D(0,0);
		toReturn.LoadImage(lzip.decompressBuffer(thumbZipped));
		return toReturn;
	}

	public bool IsFileExist (string name)
	{
		System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(persistentDataPath + "/user/");
		// The pattern name.* matches both files of a world. Any other non-zero count is logged but
		// still returns true.
		System.IO.FileInfo[] fileInfo = info.GetFiles(name + ".*");
		if(fileInfo.Length > 0)
		{
			if(fileInfo.Length != 2)
			{
				Debug.LogError("Wrong!!! Should have 2 files");
			}
			return true;
		}
		return false;
	}
	#endregion

}
