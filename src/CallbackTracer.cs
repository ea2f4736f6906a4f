using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Call back or not thats a problem.
/// </summary>
public class CallbackTracer : MonoBehaviour
{
    # region Passing reference question

    /// <summary>
    /// The combined delegate only changes the local cb, so the caller's delegate is left as it was.
    /// </summary>
    void foo(Callback cb, Callback cd)
    {
        cb += cd;
    }

    #endregion
}
