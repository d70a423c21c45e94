using System;

namespace GooglePlayGames.BasicApi.Video
{
    // IVideoClient represents a video client that can be used to access video
    // capabilities.
    public interface IVideoClient
    {
        // Asynchronously gets the set of video capabilities, including if the video
        // overlay feature is enabled and what capture modes are currently supported.
        void GetCaptureCapabilities(Action<ResponseStatus, VideoCapabilities> callback);

        // Shows the screen capture overlay, including a capture button, the capture
        // timer if the capture state is started.
        void ShowCaptureOverlay();

        // Asynchronously gets the current video capture state.
        void GetCaptureState(Action<ResponseStatus, VideoCaptureState> callback);

        // Asynchronously determines of capturing is available for a particular
        // capture mode.
        void IsCaptureAvailable(VideoCaptureMode captureMode,
                                Action<ResponseStatus, bool> callback);

        // Returns true if the video client supports video capture.
        bool IsCaptureSupported();

        // Registers listener to listen to capture overlay state change events.
        void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener);

        // Unregisters the current listener, if one is currently registered.
        void UnregisterCaptureOverlayStateChangedListener();
    }

    // CaptureOverlayStateListener receives capture overlay state changed events.
    public interface CaptureOverlayStateListener
    {
        /// <summary>
        /// Implemented by the object passed to RegisterCaptureOverlayStateChangedListener;
        /// unregistering takes no argument and removes only the current listener. overlayState may
        /// be Unknown (-1) as well as Shown (1) to Dismissed (4), and 0 names no state.
        /// </summary>
        void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);
    }
}
