using System;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Delegate to handle invitations.
    /// </summary>
    /// <param name="invitation">Invitation.</param>
    /// <param name="shouldAutoAccept">If set to <c>true</c> then 
    /// this invitation can be auto accepted by calling
    /// AcceptInvitation is true. This is typically done when the
    /// invitation was issued as a result of the user clicking
    /// the UI notification.</param>
    public delegate void InvitationReceivedDelegate(Invitation invitation,
                                                    bool shouldAutoAccept);

    /// <summary>
    /// Gravity side of the screen where popups will be displayed.
    /// </summary>
    public enum Gravity
    {
        /// <summary>
        /// Values are bit patterns, with vertical placement in bits 4 to 7 and horizontal in bits 0
        /// to 3. A vertical and a horizontal value can be OR-ed, e.g. TOP | CENTER_HORIZONTAL =
        /// 0x31.
        /// </summary>
        TOP = 0x30,      // Same value as Android's Gravity.TOP
        BOTTOM = 0x50,   // Same value as Android's Gravity.BOTTOM
        /// <summary>
        /// LEFT (0x03) and RIGHT (0x05) both contain bit 0x01, which is CENTER_HORIZONTAL, so a
        /// flag test for CENTER_HORIZONTAL matches them too; compare whole values instead.
        /// </summary>
        LEFT = 0x03,     // Same value as Android's Gravity.LEFT
        RIGHT = 0x05,    // Same value as Android's Gravity.RIGHT
        CENTER_HORIZONTAL = 0x1    // Same value as Android's Gravity.CENTER_HORIZONTAL
    }

    /// <summary>
    /// Collection of leaderboards.
    /// </summary>
    public enum LeaderboardCollection
    {
        /// <summary>
        /// Starts at 1, so default(LeaderboardCollection) names no collection.
        /// </summary>
        Public = 1,
        Social = 2
    }


    /// <summary>
    /// Where to start leaderboard scores.
    /// </summary>
    public enum LeaderboardStart
    {
        /// <summary>
        /// Starts at 1, so 0 names no start position.
        /// </summary>
        TopScores = 1,
        PlayerCentered = 2
    }

    /// <summary>
    /// Time spans for leaderboards.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        /// <summary>
        /// Starts at 1, so 0 names no time span.
        /// </summary>
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }

    /// <summary>
    /// Video capture mode describes how the captured video is recorded.
    /// </summary>
    public enum VideoCaptureMode
    {
        /// <summary>
        /// Unknown capture mode.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Write the capture content to a video file.
        /// </summary>
        File = 0,

        /// <summary>
        /// Stream video content.
        /// </summary>
        Stream = 1
    }

    /// <summary>
    /// The state of the capture overlay.
    /// </summary>
    public enum VideoCaptureOverlayState
    {
        /// <summary>
        /// Unknown Capture Overlay State
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Capture overlay shown
        /// </summary>
        Shown = 1,

        /// <summary>
        /// Capture has started.
        /// </summary>
        Started = 2,

        /// <summary>
        /// Capture has stopped.
        /// </summary>
        Stopped = 3,

        /// <summary>
        /// Capture overlay is in dimissed state.
        /// </summary>
        Dismissed = 4,
    }

    /// <summary>
    /// Video quality level determines recording quality of the captured video.
    /// </summary>
    public enum VideoQualityLevel
    {
        /// <summary>
        /// Unknown video quality level.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// SD (Standard Definition) Capture.
        /// </summary>
        SD = 0,

        /// <summary>
        /// HD (High Definition) Capture.
        /// </summary>
        HD = 1,

        /// <summary>
        /// XHD (Extended High Definition) Capture.
        /// </summary>
        XHD = 2,

        /// <summary>
        /// FullHD Capture.
        /// </summary>
        FullHD = 3
    }
}
