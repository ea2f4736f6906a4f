/*
 * Connects to Firebase, writes shared-world records and pages through the "SharedWorld" database
 * node ten keys at a time for a world browser. StartWorldBroswer checks Firebase dependencies and
 * marks the server as started only once they are available. ShareWorld pushes a record and resets
 * the two-upload counter that UploadFile and UploadDoneCheck advance. StartViewSharedWorld,
 * DisplayWorld and GetNextXWorld request pages, and GetNextXWorldResult appends each page to
 * onlineWorldList and moves the hashEnding cursor. EndViewSharedWorld schedules
 * ClearSharedWorldData to reset the list and cursor a minute later, and every failure is logged
 * and forwarded through serverErrorCatch.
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


public class UserAccountCore : MonoBehaviour
{
    /// <summary>
    /// Receives each error message after it has been logged; it may be left null.
    /// </summary>
    public Callback<string> serverErrorCatch;

    /// <summary>
    /// Set only once a dependency check succeeds; later starts then return at once.
    /// </summary>
    private bool isServerInited = false;

    private Callback uploadDoneCallBack = null;
    /// <summary>
    /// Counts finished file uploads of the current share; it reaches 2 when both are done and is
    /// then reset.
    /// </summary>
    private int uploadCount;
    /// <summary>
    /// Loaded worlds; each page is added at the end with its entries in reverse key order, so the
    /// newest key of a page comes first.
    /// </summary>
    public List<ViewWorldStruct> onlineWorldList = new List<ViewWorldStruct>();
    /// <summary>
    /// True once a page returns fewer than howManyEveryTime children, which stops DisplayWorld from
    /// asking for more.
    /// </summary>
    private bool allLoaded = false;
    private Callback startViewReady = null;
    private Callback internalLoadDone = null;

    private Firebase.DependencyStatus dependencyStatus =
        Firebase.DependencyStatus.UnavailableOther;
    /// <summary>
    /// Paging cursor: empty means start from the newest keys; otherwise it is the inclusive upper
    /// key of the next, older page.
    /// </summary>
    private string hashEnding = string.Empty;
    private int howManyEveryTime = 10;
    /// <summary>
    /// Query of the page in flight, kept so its handler can unsubscribe from that same query.
    /// </summary>
    private Query pageQuery = null;

    private void ServerErrorEvent(string errorMessage)
    {
        Debug.LogError("Firebase Error: " + errorMessage);
        if (serverErrorCatch != null)
        {
            serverErrorCatch(errorMessage);
        }
    }

    /// <summary>
    /// Succeeds at most once; a failed check reports an error and leaves a later call free to try
    /// again.
    /// </summary>
    public void StartWorldBroswer()
    {
        if (isServerInited)
        {
            return;
        }

        if (ConnectToFirebase())
        {
            Debug.LogWarning("Connected");
            isServerInited = true;
        }
        else
        {
            ServerErrorEvent("Connect to Firebase Error.");
        }
    }

    bool ConnectToFirebase()
    {
        // Returns true only if the dependencies are already available at this call, and false
        // while the asynchronous fix is still running.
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
                    Debug.LogWarning("Avaliable");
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
    /// Stores the completion callback, pushes the world's database record and starts a fresh upload
    /// count. The callback is shared state, so a second share replaces the first one's callback.
    /// </summary>
    public void ShareWorld(string worldName, Callback callBackWhenDone)
    {
        uploadDoneCallBack = callBackWhenDone;
        string hashKey = UploadWorld(worldName);

        Debug.LogWarning("Key=" + hashKey);

        uploadCount = 0;
    }

    string UploadWorld(string worldName)
    {
        Debug.LogWarning("Start Upload New World");
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference("SharedWorld");
        string hashKey = reference.Push().Key; // Unique hash key for this world.

        string json = JsonUtility.ToJson(new OnlineWorldData()
        {     // Info of the world in string format.
            Title = worldName,
            Approved = false,
            UID = "1231"
        });
        // The write is not awaited; the key is returned whether or not the write succeeds.
        reference.Child(hashKey).SetRawJsonValueAsync(json);

        return hashKey;
    }


    /// <summary>
    /// Reads the whole file into memory, uploads it to the storage URL and checks each frame until
    /// the task completes. A fault is reported and ends the coroutine without counting the upload.
    /// </summary>
    IEnumerator UploadFile(string filePath, string urlPath, string worldName)
    {    // For Group Dig use .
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
            Debug.LogWarning(worldName + " Upload Done");
            UploadDoneCheck(worldName);
        }
    }

    void UploadDoneCheck(string worldName)
    {
        uploadCount += 1;
        Debug.LogWarning("Upload DOne Check = " + uploadCount);
        // Two uploads make a share; only then is the share recorded and the callback run once and
        // cleared.
        if (uploadCount == 2)
        {
            CubeDatabase.ins.RecordWorldShared(worldName);
            Debug.LogWarning("Upload Both Done");
            if (uploadDoneCallBack != null)
            {
                Debug.LogWarning("Should Call Back For Upload Done");
                uploadDoneCallBack();
                uploadDoneCallBack = null;
            }

            uploadCount = 0;
        }
    }

    /// <summary>
    /// If a list is cached, cancels any pending clear and reports ready at once; otherwise stores
    /// the callback and fetches the first page.
    /// </summary>
    public void StartViewSharedWorld(Callback whenReady)
    {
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
        // Clears the list after 60 seconds unless StartViewSharedWorld cancels the clear first.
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
        // Requests a page only when exactly five entries remain from index: with 10 loaded, index
        // 5 gives 10 - 5 = 5. The index must lie inside the list, or the lookup below throws.
        if (!allLoaded && onlineWorldList.Count - index == 5)
        {
            GetNextXWorld();
        }

        // Calls back only when the thumbnail is already present; otherwise nothing is reported.
        if (onlineWorldList[index].thumbZipped != null)
        {
            worldThumbReady();
            return;
        }
    }

    private void GetNextXWorld()
    {
        Debug.LogWarning("StartGetNext10");
        // LimitToLast takes the highest keys, and push keys sort by creation time, so the first
        // page holds the newest worlds.
        if (hashEnding == string.Empty)
        {
            (pageQuery = FirebaseDatabase.DefaultInstance
        .GetReference("SharedWorld")
        .OrderByKey().LimitToLast(howManyEveryTime))
        .ValueChanged += GetNextXWorldResult;
        }

        else
        {
            (pageQuery = FirebaseDatabase.DefaultInstance
        .GetReference("SharedWorld")
        .OrderByKey().EndAt(hashEnding).LimitToLast(howManyEveryTime))
        .ValueChanged += GetNextXWorldResult;
        }
    }

    /// <summary>
    /// Appends every child of the page with its title and key, marked as not downloaded, then moves
    /// the cursor, detects the last page and runs the ready callbacks. A database error is reported
    /// and ends the handler before any callback runs.
    /// </summary>
    void GetNextXWorldResult(object sender, ValueChangedEventArgs args)
    {
        // One result a page: later changes to the data must not add the page again.
        pageQuery.ValueChanged -= GetNextXWorldResult;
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
            s.isDownloaded = false;
            // Inserting each child at the same index reverses the page: children A, B, C inserted
            // at index 3 leave C, B, A, so the oldest key ends up last.
            onlineWorldList.Insert(now, s);
        }

        // The next page ends just below this page's first, oldest key (EndAt is inclusive).
        if (onlineWorldList.Count > now)
            hashEnding = WorldShareCore.PrevString(onlineWorldList[onlineWorldList.Count - 1].worldID);
        Debug.LogWarning("New Hash End " + hashEnding);

        // A short page means no older keys remain; for example, 4 children returned when 10 were
        // asked for.
        if (args.Snapshot.ChildrenCount < howManyEveryTime)
        {
            allLoaded = true;
            Debug.LogError("All Online world loaded.");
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

    // Temp Debug Logic
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            ShareWorld("TempTempTest", null);
        }
    }

    public void DebugShareWorld()
    {
        ShareWorld(System.DateTime.Now.ToString(), null);
    }

    #region Debug Code
    public void DebugGetFirebaseInstance()
    {
    }
    #endregion

}

/// <summary>
/// Serialized by JsonUtility into the keys Title, Approved and UID; the paging handlers read
/// children by these same names.
/// </summary>
public class OnlineWorldData
{    // Contain these three basic info of the world.
    public string Title;
    public bool Approved;
    public string UID;
}
