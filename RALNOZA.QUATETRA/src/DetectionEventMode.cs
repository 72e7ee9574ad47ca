namespace RALNOZA.QUATETRA
{
    /// <summary>
    /// Specifies the mode of detection unit activeness.
    /// </summary>
    /// <seealso cref="RALNOZA.QUATETRA.IUnitDetector.SetEventMode"/>
    public enum DetectionEventMode
    {
        /// <summary>
        /// Detect the activeness of unit based on insert/remove event receiving from OS
        /// </summary>
        DETECT_MODE_EVENT = 0,
        /// <summary>
        /// Detect the activeness of unit based on timer searching
        /// </summary>
        DETECT_MODE_TIMER = 1,

    };
}
