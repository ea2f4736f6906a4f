/*
 * Shares worlds through Firebase and lets a browser page through, preview and download the
 * approved ones. ShareWorld pushes a record under "Dig/SharedWorld/" and uploads the world's .data
 * and .thumb files to storage under the pushed key, counting both uploads before it records the
 * share. StartViewSharedWorld, DisplayWorld and GetNextXWorld fetch pages of ten keys, newest
 * first, and the page handler keeps approved entries in onlineWorldList and moves the hashEnding
 * cursor with PrevString. DisplayWorld also fetches missing thumbnails, and DownloadTheWorld
 * writes a listed world's thumbnail and data into the user data folder as name#key files. Every
 * failure goes to serverErrorCatch.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Database;
using Firebase.Storage;
using Firebase.Unity.Editor;
using EllatecDigCubeDatabase;


public class WorldShareCore : MonoBehaviour
{
    public static WorldShareCore instance;
    public Callback<string> serverErrorCatch;

    /// <summary>
    /// Storage folder URL; each shared file is stored as the world's pushed key plus .data or
    /// .thumb.
    /// </summary>
    private string MyStorageBucket = "gs://shared-worlds.example/Dig/SharedWorld/";

    private bool isServerInited = false;

    private Callback uploadDoneCallBack = null;
    private int uploadCount;
    public List<ViewWorldStruct> onlineWorldList = new List<ViewWorldStruct>();
    /// <summary>
    /// isLoading is true from a page request until its result arrives, so DisplayWorld never starts
    /// a second request meanwhile; allLoaded stops requests after the last page.
    /// </summary>
    private bool allLoaded = false, isLoading = false;
    private Callback startViewReady = null;
    private Callback internalLoadDone = null;
    private Callback downloadWorldDoneCallBack = null;

    private Firebase.DependencyStatus dependencyStatus =
        Firebase.DependencyStatus.UnavailableOther;
    /// <summary>
    /// Paging cursor: empty means start from the newest keys; otherwise it is the inclusive upper
    /// key of the next, older page.
    /// </summary>
    private string hashEnding = string.Empty;
    private int howManyEveryTime = 10;
    /// <summary>
    /// Query of the page in flight, kept so its handler unsubscribes from that same query.
    /// </summary>
    private Query pageQuery = null;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            DestroyImmediate(this.gameObject);
        }
    }

    private void ServerErrorEvent(string errorMessage)
    {
        if (serverErrorCatch != null)
        {
            serverErrorCatch(errorMessage);
        }
    }

    /// <summary>
    /// Connects once. A successful dependency check sets the database URL and marks the server as
    /// started; a failed one reports an error and leaves a later call free to retry.
    /// </summary>
    public void StartWorldBroswer()
    {
        if (isServerInited)
        {
            return;
        }

        if (ConnectToFirebase())
        {
            Debug.LogWarning("Connected to firebase");
            GetFirebaseInstance();
        }
        else
        {
            ServerErrorEvent("Connect to Firebase Error.");
        }
    }

    /// <summary>
    /// Returns true only if the dependencies are already available at this call.
    /// </summary>
    bool ConnectToFirebase()
    {
        dependencyStatus = FirebaseApp.CheckDependencies();
        if (dependencyStatus != DependencyStatus.Available)
        {
            // The fix runs asynchronously, its result handled on the main thread; until it has
            // made them available, the browser is not connected and a later start tries again.
            FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                dependencyStatus = FirebaseApp.CheckDependencies();
                if (dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    return true;
                }
                else
                {
                    ServerErrorEvent(
                        "Could not resolve all Firebase dependencies: " + dependencyStatus);
                    return false;
                }
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            return false;
        }
        return true;
    }

    /// <summary>
    /// Gives the editor a fixed database URL, replaces it with the app options' URL whenever one is
    /// configured, and only then marks the server as started.
    /// </summary>
    void GetFirebaseInstance()
    {
        var app = Firebase.FirebaseApp.DefaultInstance;
        // NOTE: You'll need to replace this url with your Firebase App's database
        // path in order for the database connection to work correctly in editor.
        app.SetEditorDatabaseUrl("https://shared-worlds-db.example/");
        if (app.Options.DatabaseUrl != null)
            app.SetEditorDatabaseUrl(app.Options.DatabaseUrl);
        isServerInited = true;
    }

    // Share World Response
    public void ShareWorld(string worldName, Callback callBackWhenDone)
    {
        // The callback, like uploadCount, is shared by all shares, so a second share started
        // before the first ends resets the count and replaces the callback.
        uploadDoneCallBack = callBackWhenDone;

        string hashKey = UploadWorld(worldName);

        uploadCount = 0;
        // Both files are read from the user data folder by world name and stored under the pushed
        // key; for example, world Castle with key K uploads Castle.data as K.data and Castle.thumb
        // as K.thumb.
        StartCoroutine(UploadFile(CubeDatabase.ins.userDataPath + "/" + worldName + ".data",
            string.Format(MyStorageBucket + "{0}.data", hashKey), worldName));
        StartCoroutine(UploadFile(CubeDatabase.ins.userDataPath + "/" + worldName + ".thumb",
            string.Format(MyStorageBucket + "{0}.thumb", hashKey), worldName));
    }

    string UploadWorld(string worldName)
    {
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference("Dig/SharedWorld/");
        string hashKey = reference.Push().Key; // Unique hash key for this world.

        // Stores the sharer's UID with Approved set to false; the browser lists an entry only
        // after its Approved value has been set to true.
        string json = JsonUtility.ToJson(new OnlineWorldData()
        {     // Info of the world in string format.
            Title = worldName,
            Approved = false,
            UID = CubeDatabase.ins.UID
        });
        // Not awaited; the file uploads start without waiting for this write.
        reference.Child(hashKey).SetRawJsonValueAsync(json);

        return hashKey;
    }

    /// <summary>
    /// Reads the whole file into memory and checks each frame until the upload completes. A fault
    /// is reported and the upload is not counted, so the share never completes.
    /// </summary>
    IEnumerator UploadFile(string filePath, string urlPath, string worldName)
    {
        byte[] fileByteArr = File.ReadAllBytes(filePath);
        StorageReference reference =
          FirebaseStorage.DefaultInstance.GetReferenceFromUrl(urlPath);
        var task = reference.PutBytesAsync(fileByteArr);
        yield return new WaitUntil(() => task.IsCompleted);
        if (task.IsFaulted)
        {
            ServerErrorEvent(task.Exception.ToString());
            yield break;
        }
        else
        {
            UploadDoneCheck(worldName);
        }
    }

    void UploadDoneCheck(string worldName)
    {
        uploadCount += 1;
        // Only the second finished upload records the share and runs the callback, once, before
        // the count resets.
        if (uploadCount == 2)
        {
            CubeDatabase.ins.RecordWorldShared(worldName);
            if (uploadDoneCallBack != null)
            {
                uploadDoneCallBack();
                uploadDoneCallBack = null;
            }

            uploadCount = 0;
        }
    }

    public void StartViewSharedWorld(Callback whenReady)
    {
        // A cached list is reused: any pending clear is cancelled and whenReady runs at once.
        if (onlineWorldList.Count > 0)
        {
            CancelInvoke("ClearSharedWorldData");
            whenReady();
            return;
        }
        startViewReady = whenReady;

        GetNextXWorld();
    }

    public void EndViewSharedWorld()
    {
        // The list survives 60 seconds after viewing ends, so returning within that time reuses
        // it.
        Invoke("ClearSharedWorldData", 60 * 1);
    }

    void ClearSharedWorldData()
    {
        allLoaded = false;
        onlineWorldList.Clear();
        hashEnding = string.Empty;

        Resources.UnloadUnusedAssets();
    }

    public void DisplayWorld(int index, Callback worldThumbReady)
    {
        Debug.LogWarning("Display World");

        // Prefetches when fewer than five entries lie past index. With 10 loaded, index 6 gives 10
        // - 6 = 4, so the next page is requested unless one is already loading or all are loaded.
        if (!allLoaded && onlineWorldList.Count - index < 5 && !isLoading)
        {
            Debug.LogWarning("onlineWorldList.Count - index = " + (onlineWorldList.Count - index));
            GetNextXWorld();
        }

        // index must lie inside the list; a cached thumbnail is reported at once, otherwise it is
        // fetched.
        if (onlineWorldList[index].thumbZipped != null)
        {
            worldThumbReady();
            return;
        }
        else
        {
            GetWorldThumb(index, worldThumbReady);
        }
    }

    private void GetNextXWorld()
    {
        isLoading = true;
        Debug.LogWarning("StartGetNext10");
        // The first page takes the highest keys, and push keys sort by creation time, so these are
        // the newest worlds; later pages end at the cursor.
        if (hashEnding == string.Empty)
        {
            Debug.Log("Alpha");
            (pageQuery = FirebaseDatabase.DefaultInstance
        .GetReference("Dig/SharedWorld/")
        .OrderByKey().LimitToLast(howManyEveryTime))
        .ValueChanged += GetNextXWorldResult;
        }

        else
        {
            Debug.Log("Beta");
            (pageQuery = FirebaseDatabase.DefaultInstance
        .GetReference("Dig/SharedWorld/")
        .OrderByKey().EndAt(hashEnding).LimitToLast(howManyEveryTime))
        .ValueChanged += GetNextXWorldResult;
        }
    }

    /// <summary>
    /// Keeps only children whose Approved value reads true in any letter case, marking each as
    /// downloaded if its local file exists. The cursor moves below the page's first, oldest child
    /// whether or not that child is approved, so a page of only unapproved worlds still advances. A
    /// database error is reported and returns without running the ready callbacks.
    /// </summary>
    void GetNextXWorldResult(object sender, ValueChangedEventArgs args)
    {
        isLoading = false;
        // One result a page: later changes to the data must not add the page again.
        pageQuery.ValueChanged -= GetNextXWorldResult;

        Debug.Log("Gamma");

        if (args.DatabaseError != null)
        {
            Debug.Log("Reult Error: " + args.DatabaseError.Message);
            ServerErrorEvent(args.DatabaseError.Message);
            return;
        }

        int now = onlineWorldList.Count;
        int tempCount = 0;
        int tempCountAll = 0;
        string oldestKey = string.Empty;

        foreach (DataSnapshot childSnapshot in args.Snapshot.Children)
        {
            tempCountAll++;
            if (childSnapshot.Child("Approved").Value.ToString().ToLower() == "true")
            {
                tempCount++;
                Debug.Log("Key ----- " + childSnapshot.Key + "  " + childSnapshot.Child("Title").Value.ToString());
                ViewWorldStruct s = new ViewWorldStruct();
                s.worldName = childSnapshot.Child("Title").Value.ToString();
                s.worldID = childSnapshot.Key;
                s.isDownloaded = IsAlreadyDownloaded(s.worldName, s.worldID);
                // Inserting at the same index reverses the page: A, B, C inserted at index 3 leave
                // C, B, A, newest first.
                onlineWorldList.Insert(now, s);

            }
            // Children arrive in ascending key order, so the first one holds the oldest key of the
            // page.
            if (tempCountAll == 1)
            {
                oldestKey = childSnapshot.Key;
            }
        }

        if (oldestKey != string.Empty)
        {
            hashEnding = PrevString(oldestKey);
        }

        Debug.LogWarning("New Hash End " + hashEnding);

        // A page with fewer than ten children means no older keys remain; for example, 6 of 10
        // sets allLoaded.
        if (args.Snapshot.ChildrenCount < howManyEveryTime)
        {
            allLoaded = true;
            Debug.LogError("All Online world loaded.");
        }

        // A full page with nothing approved adds nothing, so the next older page is fetched at
        // once; the ready callbacks run only for a page with approved entries or for the last
        // page.
        if (tempCount == 0 && !allLoaded)
        {
            GetNextXWorld();
            return;
        }

        if (startViewReady != null)
        {
            startViewReady();
        }

        if (internalLoadDone != null)
        {
            internalLoadDone();
        }
    }

    void GetWorldThumb(int index, Callback worldThumbReady)
    {
        StartCoroutine(GetThumbFromFirebaseStorage(
            string.Format(MyStorageBucket + "{0}.thumb", onlineWorldList[index].worldID), index, worldThumbReady));
    }

    IEnumerator GetThumbFromFirebaseStorage(string urlPath, int index, Callback worldThumbReady)
    {
        StorageReference reference =
          FirebaseStorage.DefaultInstance.GetReferenceFromUrl(urlPath);
        // Caps the thumbnail download at 1024 × 1024 = 1,048,576 bytes.
        var task = reference.GetBytesAsync(1024 * 1024);
        yield return new WaitUntil(() => task.IsCompleted);

        if (task.IsFaulted)
        {
            ServerErrorEvent(task.Exception.ToString());
            yield break;
        }
        else
        {
            ViewWorldStruct s = onlineWorldList[index];
            s.thumbZipped = task.Result;
            onlineWorldList[index] = s;
            worldThumbReady();
            Debug.LogWarning("Finished thumb downloading.");
        }
    }

    //  Download a world
    public void DownloadTheWorld(int index, Callback downloadDone)
    {
        downloadWorldDoneCallBack = downloadDone;
        // Local files are named title#key, the same name that IsAlreadyDownloaded checks.
        string fileName = onlineWorldList[index].worldName + "#" + onlineWorldList[index].worldID;

        // The title comes from the database, so both resolved paths must stay inside the user data
        // folder; a title such as ../x is rejected with an error before anything is written.
        if (!IsInsideUserDataPath(fileName + ".thumb") || !IsInsideUserDataPath(fileName + ".data"))
        {
            ServerErrorEvent("Invalid world name: " + onlineWorldList[index].worldName);
            return;
        }

        // Write thumb encripted to local.
        // A thumbnail that never arrived is written empty, so the world is still listed.
        File.WriteAllBytes(CubeDatabase.ins.userDataPath + "/" + fileName + ".thumb", onlineWorldList[index].thumbZipped ?? new byte[0]);

        StartCoroutine(DownloadFileFromFirebaseStorage(string.Format(MyStorageBucket + "{0}.data", onlineWorldList[index].worldID), fileName + ".data"
            , downloadDone, index));
    }

    /// <summary>
    /// Writes the data file and marks the entry as downloaded only on success; a fault is reported
    /// and downloadDone never runs.
    /// </summary>
    IEnumerator DownloadFileFromFirebaseStorage(string urlPath, string toName, Callback downloadDone, int index)
    {
        StorageReference reference =
          FirebaseStorage.DefaultInstance.GetReferenceFromUrl(urlPath);
        // A world file may be of any size, as uploads are.
        var task = reference.GetBytesAsync(long.MaxValue);
        yield return new WaitUntil(() => task.IsCompleted);
        if (task.IsFaulted)
        {
            ServerErrorEvent(task.Exception.ToString());
            yield break;
        }
        else
        {
            File.WriteAllBytes(CubeDatabase.ins.userDataPath + "/" + toName, task.Result);
            Debug.LogWarning("Finished file downloading.");
            ViewWorldStruct s = onlineWorldList[index];
            s.isDownloaded = true;
            onlineWorldList[index] = s;

            downloadDone();
        }
    }

    /// <summary>
    /// Returns the key with its last character lowered one step, so the inclusive EndAt of the next
    /// page stops below this key; for example, a final 'b' becomes 'a' and a final '0' becomes '-'.
    /// Each listed character jumps to the given code, and every other character drops by one. The
    /// string must be non-empty, or indexing it throws.
    /// </summary>
    public static string PrevString(string hashStr)
    {
        char final = hashStr[hashStr.Length - 1];
        int DecInd = final;
        if (DecInd == 45) // '-'
            DecInd = 43;//'+'
        else if (DecInd == 48) // '0'
            DecInd = 45;
        else if (DecInd == 65) // 'A'
            DecInd = 61;
        else if (DecInd == 95) // '_'
            DecInd = 90;
        else if (DecInd == 97) // 'a'
            DecInd = 95;
        else
            DecInd--;

        hashStr = hashStr.Substring(0, hashStr.Length - 1) + (char)DecInd;
        return hashStr;
    }

    /// <summary>
    /// Both paths are fully resolved, which folds any .. segments, and the file's path must begin
    /// with the resolved folder path under an ordinal comparison.
    /// </summary>
    private bool IsInsideUserDataPath(string fileName)
    {
        string basePath = Path.GetFullPath(CubeDatabase.ins.userDataPath + "/");
        string fullPath = Path.GetFullPath(CubeDatabase.ins.userDataPath + "/" + fileName);
        return fullPath.StartsWith(basePath, System.StringComparison.Ordinal);
    }

    bool IsAlreadyDownloaded(string worldName, string worldID)
    {
        return CubeDatabase.ins.IsFileExist(worldName + "#" + worldID);
    }

    #region Debug Code
    // Temp Debug Logic
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            GetNextXWorldDebug();
        }
    }

    public void DebugStartWorldBroswer()
    {
        StartWorldBroswer();
    }

    public void DebugGetFirebaseInstance()
    {
        GetFirebaseInstance();
    }

    public void DebugGetNextXWorldDebug()
    {
        GetNextXWorldDebug();
    }

    /// <summary>
    /// Keeps no reference to the query, so the handler stays subscribed and runs on every value
    /// change of these keys.
    /// </summary>
    private void GetNextXWorldDebug()
    {
        Debug.LogWarning("StartGetNext10 Debug");
        FirebaseDatabase.DefaultInstance
    .GetReference("Dig/SharedWorld/")
    .OrderByKey().LimitToLast(howManyEveryTime)
    .ValueChanged += GetNextXWorldResultDebug;
    }

    /// <summary>
    /// Appends every child, approved or not, and leaves the cursor and the ready callbacks
    /// untouched.
    /// </summary>
    void GetNextXWorldResultDebug(object sender, ValueChangedEventArgs args)
    {
        Debug.LogWarning("GetNextXWorldResult Debug");

        if (args.DatabaseError != null)
        {
            ServerErrorEvent(args.DatabaseError.Message);
            return;
        }

        int now = onlineWorldList.Count;

        foreach (DataSnapshot childSnapshot in args.Snapshot.Children)
        {
            Debug.Log(childSnapshot.Key + "  " + childSnapshot.Child("Title").Value.ToString());
            ViewWorldStruct s = new ViewWorldStruct();
            s.worldName = childSnapshot.Child("Title").Value.ToString();
            s.worldID = childSnapshot.Key;
            s.isDownloaded = IsAlreadyDownloaded(s.worldName, s.worldID);
            onlineWorldList.Insert(now, s);
        }
    }
    #endregion
}
