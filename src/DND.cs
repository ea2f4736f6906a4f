using UnityEngine;

/// <summary>
/// Force this game object to not be destroyed when loading another scene 
/// </summary>
public class DND : MonoBehaviour
{
    void Awake()
	{
        // Every instance that wakes is kept, so loading a scene that holds this object again adds
        // another persistent copy.
        DontDestroyOnLoad(gameObject);
    }
}
