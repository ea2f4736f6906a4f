// Stand-in for the AR SDK's services (view mode, torch, account, on-screen keyboard, screen recorder):
// MonoBehaviours placed in the scene; the host answers the keyboard. Nothing is recorded or lit.
using UnityEngine;

namespace MergeCube
{
    public class MergeCubeSDK : MonoBehaviour
    {
        public enum ViewMode { FULLSCREEN, STANDARD, AR }

        public static MergeCubeSDK instance;
        public ViewMode viewMode = ViewMode.FULLSCREEN;
        public event System.Action<bool> OnViewModeSwap;
        public bool isFlashLightOn { get; private set; }

        void Awake() { instance = this; }

        public void SwitchFlashLight() { isFlashLightOn = !isFlashLightOn; }
    }

    /// <summary>Nobody signs in here: the user id is empty.</summary>
    public class MergeUserAccount : MonoBehaviour
    {
        public static MergeUserAccount instance;
        public string UserID { get { return string.Empty; } }

        void Awake() { instance = this; }
    }

    public enum ResultCode { SUCCESS, USER_CANCEL, ERROR }

    public class KeyboardInputResponse
    {
        public ResultCode responseCode;
        public string value;
    }

    public class KeyboardManager : MonoBehaviour
    {
        public static KeyboardManager instance;
        System.Action<KeyboardInputResponse> pending;

        void Awake() { instance = this; }

        public bool isOpen { get { return pending != null; } }

        public void OpenKeyboard(System.Action<KeyboardInputResponse> callback) { pending = callback; }

        /// <summary>Host side: answers the open keyboard with the typed text.</summary>
        public void Answer(string text) { Close(new KeyboardInputResponse { responseCode = ResultCode.SUCCESS, value = text }); }

        /// <summary>Host side: the user closes the keyboard.</summary>
        public void Cancel() { Close(new KeyboardInputResponse { responseCode = ResultCode.USER_CANCEL, value = string.Empty }); }

        void Close(KeyboardInputResponse response)
        {
            System.Action<KeyboardInputResponse> callback = pending;
            pending = null;
            if (callback != null) Engine.Guard(() => callback(response));
        }
    }

    public class RecordingManager : MonoBehaviour
    {
        public static RecordingManager instance;
        System.Action onSaved;

        void Awake() { instance = this; }

        public bool isRecording { get; private set; }

        public void StartRec(string fileName, System.Action onSaved)
        {
            this.onSaved = onSaved;
            isRecording = true;
        }

        /// <summary>There is nothing to write: the recording counts as saved at once.</summary>
        public void StopRec()
        {
            isRecording = false;
            if (onSaved != null) onSaved();
        }
    }
}
