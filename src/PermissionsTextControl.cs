using UnityEngine;

//Used to turn off one or the other of the text objects if not on the right platform 
public class PermissionsTextControl : MonoBehaviour
{
    public GameObject[] androidText;
    public GameObject[] iosText;

    /// <summary>
    /// Any platform other than Android, the editor included, hides the Android text and leaves the
    /// iOS text showing.
    /// </summary>
    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            foreach (GameObject obj in iosText)
            {
                obj.SetActive(false);//Turn off the visibility
            }
        }
        else
        {
            foreach (GameObject obj in androidText)
            {
                obj.SetActive(false);//Turn off the visibility
            }
        }
    }
}
