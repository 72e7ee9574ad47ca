using System.Collections.Generic;

namespace RALNOZA.QUATETRA
{
    /// <summary>
    /// Global handler for updating panel status
    /// </summary>    
    /// <param name="panel">The panel whose status changed</param>
    /// <param name="connected">Denotes the (dis)connection status</param>
    /// <param name="portno">The port number of the unit</param>
    /// <seealso cref="RALNOZA.QUATETRA.IUnitDetector.OnChange"/>
    public delegate void ActivePositionsChangedGlobal(int panel, bool connected, int portno);

    /// <summary>
    /// Global handler for communicating the latest detection updates as USB_PORT_INFO_LIST to all listening parties.
    /// </summary>
    /// <param name="portCollection">Collections of USB_PORT_INFO_LIST</param>
    public delegate void GetUsbPortListChangeEvent(USBEnumerator.USB_PORT_INFO_LIST portCollection);

    /// <summary>
    /// Indicates device detection interface
    /// </summary>
    public interface IUnitDetector 
    {        
        /// <summary>
        /// Gets the list of keywords ( i.e usb bus info) matching with devices of interest
        /// </summary>
        List<string> PortKeyWord { get; }
        /// <summary>
        /// Invoked while unit (dis)connected from the machine
        /// </summary>
        event ActivePositionsChangedGlobal OnChange;

        /// <summary>
        /// Set instance of detection, either port number or physical address
        /// </summary>
        /// <seealso cref="RALNOZA.QUATETRA.DetectionInstance"/>
        DetectionInstance SetDetectionInstance { set; }
        /// <summary>
        /// Set the event mode for detecting activeness of unit
        /// </summary>
        /// <seealso cref="RALNOZA.QUATETRA.DetectionEventMode"/>
        DetectionEventMode SetEventMode { set; }
        /// <summary>
        /// Gets or sets the collections of port number.
        /// </summary>
        /// <value>
        /// The expectedListOfPorts.
        /// </value>
        Dictionary<int, int[]> ExpectedListOfPorts { get; set; }
        /// <summary>
        /// Gets or sets the collections of physical address.
        /// </summary>
        /// <value>
        /// The expected physical address.
        /// </value>
        Dictionary<int, string> ExpectedListOfPhysicalAddress { get; set; }
        /// <summary>
        /// Gets or sets the hardware identifier.
        /// </summary>
        /// <value>
        /// The expected hardware identifier.
        /// </value>
        string ExpectedHardwareId { get; set; }
        /// <summary>
        /// Stops device detection
        /// </summary>
        void Stop();
        /// <summary>
        /// Starts device detection
        /// </summary>
        void Start();
    }
}
