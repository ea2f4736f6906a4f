using UnityEngine;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;

/// <summary>
/// Webgl Compress Test.
/// </summary>
public class testGzipWebGL : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        // Compression test component; it only logs at start.
        Debug.Log("Only for WebGL");
    }

}
