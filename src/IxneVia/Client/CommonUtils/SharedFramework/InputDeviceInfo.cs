namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// A keyboard or mouse found by InputDevices: USB vendor and product ids and the device type.
    /// </summary>
    public class InputDeviceInfo
    {
        public uint vendor { get; set; }
        public uint id { get; set; }
        public string type { get; set; }
    }
}
