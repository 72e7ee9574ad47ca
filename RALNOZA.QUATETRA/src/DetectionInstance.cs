using System.ComponentModel;

namespace RALNOZA.QUATETRA
{
    /// <summary>
    /// Specifies the instance type of detection unit.
    /// </summary>
    /// <seealso cref="RALNOZA.QUATETRA.IUnitDetector.SetDetectionInstance"/>
    public enum DetectionInstance
    {
        /// <summary>
        /// Detect the activeness of unit by its physical address
        /// </summary>
        [Description("DETECT_INST_PHY_ADDR")]
        DETECT_INST_PHY_ADDR = 0,
        /// <summary>
        /// Detect the activeness of unit by its port number
        /// </summary>
        [Description("DETECT_INST_PORT_NO")]
        DETECT_INST_PORT_NO = 1
    }
}
