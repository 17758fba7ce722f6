namespace VisualPresenter {
    /// <summary>
    /// Kind of recording to start; the first three record the camera, Screen and ScreenWithPiP
    /// record the screen.
    /// </summary>
    public enum RecordingType {
        Normal,
        TimeLapse,
        SlowMotion,

        /// <summary>
        /// Record screen.
        /// </summary>
        Screen,
        /// <summary>
        /// Record screen and camera in PiP.
        /// </summary>
        ScreenWithPiP,
    }
}
