using System;
using System.Windows;
using System.Security;
using System.Runtime.InteropServices;


namespace ShellLinkHelper
{
        /// <summary>
        /// The fields must stay in this order: a 16-byte Guid, then an int, packed to 20 bytes.
        /// This matches the native PROPERTYKEY layout of a GUID followed by a DWORD.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PropertyKey
    {
        /// <summary>GUID of the proeprty</summary>
        private Guid formatId;

        /// <summary>Numeric identifier of the proeprty</summary>
        private int propertyId;

        /// <summary>GUID of the propery</summary>
        public Guid FormatId
        {
            get { return formatId; }
        }

        /// <summary>Numeric identifier of the propery</summary>
        public int PropertyId
        {
            get { return propertyId; }
        }

        /// <summary>Initializes a new instance of the PropertyKey struct</summary>
        /// <param name="formatId">GUID of the new instance</param>
        /// <param name="propertyId">Numeric idenftifier of the new instance</param>
        public PropertyKey(Guid formatId, int propertyId)
        {
            this.formatId = formatId;
            this.propertyId = propertyId;
        }

        /// <summary>Initializes a new instance of the PropertyKey strut</summary>
        /// <param name="formatId">GUID of the new instance</param>
        /// <param name="propertyId">Numeric idenftifier of the new instance</param>
        public PropertyKey(string formatId, int propertyId)
        {
            // new Guid throws for null or text that is not a GUID.
            this.formatId = new Guid(formatId);
            this.propertyId = propertyId;
        }
    }
    /// <summary>Represents a COM property variant</summary>
    /// <remarks>
    /// At this time, PropVariant can only get/set a string value and
    /// only supports the VT.EMPTY and VT_LPWSTR variant types.
    /// </remarks>
    [StructLayout(LayoutKind.Explicit)]
    public sealed class PropVariant : IDisposable
    {
        /// <summary>The variant type</summary>
        [FieldOffset(0)]
        private ushort valueType;

        /// <summary>The variant value</summary>
        [FieldOffset(8)]
        private IntPtr ptr;

        /// <summary>Clears an existing variant value</summary>
        /// <param name="pvar">PropVariant to clear</param>
        [DllImport("Ole32.dll", PreserveSig = false)]
        public extern static void PropVariantClear([In, Out] PropVariant pvar);


        /// <summary>Gets/sets the type of value represented by this instance</summary>
        public System.Runtime.InteropServices.VarEnum VarType
        {
            // The layout puts valueType at offset 0 and the value at offset 8, as in a native
            // PROPVARIANT.
            get { return (VarEnum)valueType; }
            set { this.valueType = (ushort)value; }
        }

        /// <summary>Gets whether the value of this instance is empty</summary>
        public bool IsNullOrEmpty
        {
            get { return (valueType == (ushort)VarEnum.VT_EMPTY || valueType == (ushort)VarEnum.VT_NULL); }
        }

        /// <summary>Gets the string value of this instance</summary>
        public string Value
        {
            // The pointer is read as UTF-16 whatever VarType says, so check IsNullOrEmpty first. A
            // zero pointer gives null.
            get { return Marshal.PtrToStringUni(this.ptr); }
        }

        /// <summary>
        /// This leaves the type at 0 (VT_EMPTY) and the pointer at zero, so native code can fill
        /// the instance through the [Out] parameter.
        /// </summary>
        public PropVariant()
        {
        }

        /// <summary>Initializes a new instance of the PropVariant class</summary>
        /// <param name="value">String value to store in the property</param>
        public PropVariant(string value)
        {
            if (value == null)
            {
                // Null is rejected, but an empty string is accepted and allocated.
                throw new ArgumentException("Failed to set value.");
            }
            else
            {
                this.valueType = (ushort)VarEnum.VT_LPWSTR;
                // The string is allocated with the COM task allocator, which lets PropVariantClear
                // free it.
                this.ptr = Marshal.StringToCoTaskMemUni(value);
            }
        }

        /// <summary>Finalizes an instance of the PropVariant class</summary>
        ~PropVariant()
        {
            // Frees the native string even when Dispose was never called.
            Dispose();
        }

        /// <summary>Releases resources associated with this object</summary>
        public void Dispose()
        {
            // Frees the string according to its variant type and resets the type to VT_EMPTY. With
            // PreserveSig false, a failing HRESULT is raised as an exception.
            PropVariant.PropVariantClear(this);
            // Stops the finalizer from clearing the value a second time after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}

namespace ShellLinkHelper
{
    /// <summary>
    /// The Windows shell's IShellLinkW COM interface, in its vtable order.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
    public interface IShellLinkW
    {
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszFile, int cchMaxPath, IntPtr pfd, uint fFlags);
        void GetIDList(out IntPtr ppidl);
        void SetIDList(IntPtr pidl);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszName, int cchMaxName);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszDir, int cchMaxPath);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszArgs, int cchMaxPath);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
        void GetHotkey(out short pwHotkey);
        void SetHotkey(short wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pszIconPath, int cchIconPath, out int piIcon);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
        void Resolve(IntPtr hwnd, int fFlags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }

    /// <summary>
    /// The Windows shell's ShellLink COM class; cast it to IShellLinkW.
    /// </summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    public class ShellLink
    {
    }
}
