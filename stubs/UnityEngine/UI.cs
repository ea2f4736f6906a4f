// Stand-in for Unity's UI and event types (UnityEngine.UI, UnityEngine.Events, UnityEngine.Analytics) and the
// namespaces the scripts only import. Nothing is drawn: the elements keep their state.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color disabledColor;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [System.Serializable]
    public class UnityEvent
    {
        [System.NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// This stub only logs the name and returns nothing, unlike Unity Analytics, whose
        /// CustomEvent sends the event and returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName) { Debug.Log("Analytics event: " + customEventName); }
    }
}

namespace UnityEngine.EventSystems { }
namespace UnityEngine.SceneManagement { }
