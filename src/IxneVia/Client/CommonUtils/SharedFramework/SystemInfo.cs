/*
 * Gathers facts about the machine into one object: OS details from OSInfoHelper, processor count,
 * UI culture, screens and input devices. Create fills the plain properties first, then reads
 * screens and input devices, each in its own try block. A failure in one of them leaves that list
 * as the empty list from its initializer, and the rest of the object is still returned. Clone
 * gives a shallow or deep copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// The machine the installer runs on, as it is sent with the install-info request.
    /// </summary>
    public class SystemInfo
    {
        public string OSVersion { get; set; }
        public string OSBuild { get; set; }
        public int OSArchitecture { get; set; }
        public int ProcessorCount { get; set; }
        public string Culture { get; set; }
        public List<MonitorInfo> Monitors { get; set; } = new List<MonitorInfo>();
        public List<InputDeviceInfo> InputDevices { get; set; } = new List<InputDeviceInfo>();

        /// <summary>
        /// Reads the machine; a part that cannot be read (screens without a display, input
        /// devices off Windows) stays empty.
        /// </summary>
        public static SystemInfo Create()
        {
            var info = new SystemInfo
            {
                OSVersion = OSInfoHelper.GetOsVerByKernelDllStr(),
                OSBuild = OSInfoHelper.OSBuild,
                OSArchitecture = OSInfoHelper.getOSArchitecture(),
                ProcessorCount = Environment.ProcessorCount,
                Culture = System.Globalization.CultureInfo.CurrentUICulture.Name
            };

            try
            {
                // One DPI value is read for the whole system and given to every screen for both
                // axes. If the text is not an integer, int.Parse throws and the monitor list stays
                // empty.
                int dpi = int.Parse(OSInfoHelper.GetSystemDPI());
                info.Monitors = Screen.AllScreens.Select(screen => new MonitorInfo
                {
                    IsMain = screen.Primary,
                    Name = screen.DeviceName,
                    Resolution = screen.Bounds.Size,
                    Location = screen.Bounds.Location,
                    Dpix = dpi,
                    Dpiy = dpi
                }).ToList();
            }
            catch (Exception)
            {
            }

            try
            {
                info.InputDevices = SharedFramework.InputDevices.Devices;
            }
            catch (Exception)
            {
            }

            return info;
        }

        /// <summary>
        /// A copy; deep copies the lists as well.
        /// </summary>
        public SystemInfo Clone(bool i_Deep)
        {
            // MemberwiseClone copies references as they are, so without i_Deep the copy shares
            // both List objects with the original, and a change to one list shows in both.
            SystemInfo copy = (SystemInfo)MemberwiseClone();
            if (i_Deep)
            {
                // The deep path builds new MonitorInfo and InputDeviceInfo objects field by field.
                // A property added to either class must also be copied here, or the deep copy will
                // not carry it.
                copy.Monitors = Monitors.Select(monitor => new MonitorInfo { IsMain = monitor.IsMain, Name = monitor.Name, Resolution = monitor.Resolution, Location = monitor.Location, Dpix = monitor.Dpix, Dpiy = monitor.Dpiy }).ToList();
                copy.InputDevices = InputDevices.Select(device => new InputDeviceInfo { vendor = device.vendor, id = device.id, type = device.type }).ToList();
            }
            return copy;
        }
    }
}
