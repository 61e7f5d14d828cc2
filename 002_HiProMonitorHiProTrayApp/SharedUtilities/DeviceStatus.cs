namespace HiProMonitor.SharedUtilities
{
    /// <summary>
    /// The generation of a HI-PRO box. The default value stands for no box.
    /// </summary>
    public enum DeviceVersions
    {
        none,
        version1,
        version2
    }

    /// <summary>
    /// One HI-PRO box as the monitor service reports it. A list of these travels over the pipe as XML.
    /// </summary>
    public class DeviceStatus
    {
        public string Manufacturer { get; set; }
        public string DevicePath { get; set; }
        public bool DeviceEnabled { get; set; }
        public DeviceVersions DeviceVersion { get; set; }
    }
}
