/*
 * Lists the keyboards and mice attached to the machine through the Win32 raw input API, with one
 * entry per vendor and product code pair. GetAllRawDevices queries user32 twice: once for the
 * device count, then once to fill an unmanaged buffer, which it copies into a managed array. The
 * Devices property walks that array and asks for each keyboard or mouse device name. It parses the
 * vid and pid hex codes out of that name and merges entries that share both codes, letting a mouse
 * type win over a keyboard type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class InputDevices
    {

        // use this struct to get details about mouse
        internal struct RID_DEVICE_INFO_MOUSE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int dwId;
            [MarshalAs(UnmanagedType.U4)]
            public int dwNumberOfButtons;
            [MarshalAs(UnmanagedType.U4)]
            public int dwSampleRate;
            [MarshalAs(UnmanagedType.U4)]
            public int fHasHorizontalWheel; // Win8 and later
        }

        // this struct for the keyboard device
        internal struct RID_DEVICE_INFO_KEYBOARD
        {
            [MarshalAs(UnmanagedType.U4)]
            public int dwType;
            [MarshalAs(UnmanagedType.U4)]
            public int dwSubType;
            [MarshalAs(UnmanagedType.U4)]
            public int dwKeyboardMode;
            [MarshalAs(UnmanagedType.U4)]
            public int dwNumberOfFunctionKeys;
            [MarshalAs(UnmanagedType.U4)]
            public int dwNumberOfIndicators;
            [MarshalAs(UnmanagedType.U4)]
            public int dwNumberOfKeysTotal;
        }

        // this struct for the HID device
        internal struct RID_DEVICE_INFO_HID
        {
            [MarshalAs(UnmanagedType.U4)]
            public int dwVendorId;
            [MarshalAs(UnmanagedType.U4)]
            public int dwProductId;
            [MarshalAs(UnmanagedType.U4)]
            public int dwVersionNumber;

            // Use the following values for specific usages:
            // Mouse: HID_USAGE_PAGE_GENERIC, HID_USAGE_GENERIC_MOUSE
            // Keyboard: HID_USAGE_PAGE_GENERIC, HID_USAGE_GENERIC_KEYBOARD
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsagePage;
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsage;
        }


        /// <summary>
        /// With a zero buffer pointer, Win32 stores the device count in NumDevices and returns 0;
        /// with a buffer it fills up to NumDevices entries and returns how many it wrote, or
        /// uint.MaxValue on failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint GetRawInputDeviceList(
            IntPtr pRawInputDeviceList, ref uint NumDevices, uint Size);

        /// <summary>
        /// When pData is zero, the required size is written to pcbSize and 0 is returned; no
        /// CharSet is set, so the ANSI entry point is bound, which matches the PtrToStringAnsi read
        /// in Devices.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetRawInputDeviceInfo(
            IntPtr hDevice, uint uiCommand, IntPtr pData, ref uint pcbSize);

        /// <summary>
        /// Values passed as uiCommand to GetRawInputDeviceInfo to select which data it returns for
        /// a device.
        /// </summary>
        public enum RawInputDeviceInformationCommand : uint
        {
            RIDI_DEVICENAME = 0x20000007, // the return value is the character length, not the byte size
            RIDI_DEVICEINFO = 0x2000000b,
            RIDI_PREPARSEDDATA = 0x20000005,
        }
   
        /// <summary>
        /// Mirrors the Win32 layout of a handle followed by a 32-bit type, so PtrToStructure can
        /// read each buffer entry; the field order must stay as it is.
        /// </summary>
        public struct RAWINPUTDEVICELIST
        {
            public IntPtr hDevice;
            public RawInputDeviceType Type;
        }
        /// <summary>
        /// Devices stores these member names via ToString, so renaming a member changes the type
        /// strings callers receive, such as "MOUSE" or "KEYBOARD".
        /// </summary>
        public enum RawInputDeviceType : uint
        {
            MOUSE = 0, //Type is a mouse
            KEYBOARD = 1, //Type is a keyboard.
            HID = 2 //Type is an HID
        }

        /// <summary>
        /// Returns null when a query fails, otherwise one entry per device; the unmanaged
        /// buffer is freed before returning.
        /// </summary>
        public static RAWINPUTDEVICELIST[] GetAllRawDevices()
        {
            uint deviceCount = 0;
            // Stride of one buffer entry including padding: 16 bytes in a 64-bit process (8-byte
            // handle, 4-byte type, 4 bytes padding) and 8 bytes in a 32-bit one.
            uint dwSize = (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));
            //this first call is to check the number of devices
            uint result = GetRawInputDeviceList(IntPtr.Zero, ref deviceCount, dwSize);

            if (result != 0) //error
                return null;

            //after we have the deviceCount, we can allocate the memory to objects
            IntPtr pRawInputDeviceList = Marshal.AllocHGlobal((int)(dwSize * deviceCount));

            //now call this function again to get to actually populate the list
            result = GetRawInputDeviceList(pRawInputDeviceList, ref deviceCount, dwSize);
            if (result == uint.MaxValue) //error, e.g. a device was attached since the count query
            {
                Marshal.FreeHGlobal(pRawInputDeviceList);
                return null;
            }
            
            RAWINPUTDEVICELIST[] rawInputDeviceList = new RAWINPUTDEVICELIST[deviceCount];
            for (int i = 0; i < deviceCount; i++)
            {
                // Entry i sits at base + dwSize * i; with a 16-byte stride, entry 2 is read from
                // offset 32.
                RAWINPUTDEVICELIST rid = (RAWINPUTDEVICELIST)Marshal.PtrToStructure(
                    new IntPtr((pRawInputDeviceList.ToInt64() + (dwSize * i))), typeof(RAWINPUTDEVICELIST));
                rawInputDeviceList[i] = rid;
            }
            
            //now free this memory space
            Marshal.FreeHGlobal(pRawInputDeviceList);


            return rawInputDeviceList;
        }

        /// <summary>
        /// Queries the OS on every read and returns a new list that is never null. The list is
        /// empty when enumeration fails, and if any step throws it holds the devices gathered so
        /// far, because the catch below swallows every exception.
        /// </summary>
        public static List<InputDeviceInfo> Devices
        {
            get
            {
                List<InputDeviceInfo> inputDeviceInfoList = new List<InputDeviceInfo>();
                try
                {
                    RAWINPUTDEVICELIST[] rawInputDeviceList = GetAllRawDevices();
                    if (rawInputDeviceList == null) //something went wrong...
                        return inputDeviceInfoList;
                    Dictionary<string, InputDeviceInfo> tempDictionary = new Dictionary<string, InputDeviceInfo>();
                    foreach (RAWINPUTDEVICELIST rid in rawInputDeviceList)
                    {
                        // Type 0 is MOUSE, so only mice and keyboards pass; HID entries are
                        // skipped.
                        if (rid.Type == RawInputDeviceType.KEYBOARD || rid.Type == 0) // MOUSE and KEYBOARD
                        {
                            uint pcbSize = 0;
                            // Size-only call: on success it returns 0 and pcbSize holds the name
                            // length; a nonzero result skips the device.
                            uint res = GetRawInputDeviceInfo(rid.hDevice, (uint)RawInputDeviceInformationCommand.RIDI_DEVICENAME, IntPtr.Zero, ref pcbSize);
                            if (res == 0)
                            {

                                IntPtr pData = IntPtr.Zero;
                                pData = Marshal.AllocHGlobal((int)pcbSize);
                                GetRawInputDeviceInfo(rid.hDevice, (uint)RawInputDeviceInformationCommand.RIDI_DEVICENAME, pData, ref pcbSize);
                                
                                // The name is copied into a managed string before the buffer is
                                // released on the next line.
                                string deviceDesc = Marshal.PtrToStringAnsi(pData);
                                Marshal.FreeHGlobal(pData);
                                if (!String.IsNullOrEmpty(deviceDesc))
                                {
                                    //extract vendor and PID codes
                                    deviceDesc = deviceDesc.ToLower();
                                    UInt32 vendor = 0, id = 0;
                                    // Searches run on the lowercased name, so VID_ and vid_ both
                                    // match, and the four characters after the marker are parsed
                                    // as hex: "vid_046d" gives 0x046d = 1133. A marker without
                                    // four valid hex digits after it throws, and the outer catch
                                    // then ends the scan.
                                    int position = deviceDesc.IndexOf("vid_");
                                    if (position == -1)
                                        position = deviceDesc.IndexOf("vid&");
                                    if (position != -1)
                                    {
                                        vendor = Convert.ToUInt32(deviceDesc.Substring(position + 4, 4), 16);
                                        vendor &= 0xffff;//use only 16 bits
                                    }
                                    // Same parse for the product code, e.g. "pid_c077" gives
                                    // 0xc077 = 49271.
                                    position = deviceDesc.IndexOf("pid_");
                                    if (position == -1)
                                        position = deviceDesc.IndexOf("pid&");
                                    if (position != -1)
                                    {
                                        id = Convert.ToUInt32(deviceDesc.Substring(position + 4, 4), 16);
                                        id &= 0xffff;//use only 16 bits
                                    }

                                    // A name missing either marker leaves that code at 0, and the
                                    // device is left out.
                                    if (vendor != 0 && id != 0)
                                    {
                                        // The key joins the two decimal numbers with a separator,
                                        // e.g. vendor 1133 and product 49271 give "1133:49271".
                                        string key = vendor.ToString() + ":" + id.ToString();
                                        // A repeated vendor:product pair adds no new entry. Only a
                                        // mouse can replace a keyboard type, so a unit listed
                                        // under both types ends up as MOUSE whichever comes first.
                                        if (tempDictionary.ContainsKey(key))
                                        {
                                            InputDeviceInfo existingHe = tempDictionary[key];

                                            if (existingHe.type == RawInputDeviceType.KEYBOARD.ToString())
                                            {
                                                if (rid.Type == RawInputDeviceType.MOUSE)
                                                {
                                                    // The same object is held by inputDeviceInfoList, so
                                                    // the changed type also appears in the returned
                                                    // list.
                                                    existingHe.type = rid.Type.ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            InputDeviceInfo info = new InputDeviceInfo() { vendor = vendor, id = id, type = rid.Type.ToString() };
                                            tempDictionary.Add(key, info);

                                            // The list keeps first-seen order, which enumerating
                                            // the dictionary would not guarantee.
                                            inputDeviceInfoList.Add(info);
                                        }

                                    }
                                }
                            }


                        }
                    }

                }
                catch
                {

                }
                return inputDeviceInfoList;
            }
        }
                
    }
}
