/*
 * Declares the COM interop shapes for a shell context-menu handler: the invoke-info struct, the
 * menu and init interfaces, and an event-manager interface. Their methods map to native vtable
 * slots and are not called in this file.
 */
using System;
using System.Runtime.InteropServices;

namespace EvneNia
{
    /// <summary>
    /// Sequential layout marshals fields in declared order, so reordering them changes the layout
    /// native callers see.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CMINVOKECOMMANDINFO
    {
        public int cbSize;
        public int fMask;
        public IntPtr hwnd;
        public int lpVerb;
        public string lpParameters;
        public string lpDirectory;
        public int nShow;
        public int dwHotKey;
        public IntPtr hIcon;
    }

    /// <summary>
    /// IUnknown-based interfaces bind methods by vtable slot in declaration order, so these must
    /// keep their order.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214e4-0000-0000-c000-000000000046")]
    [ComVisible(true)]
    public interface IContextMenu
    {
        /// <summary>
        /// PreserveSig returns the int result to the caller unchanged instead of turning it into an
        /// exception.
        /// </summary>
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
        [PreserveSig]
        void InvokeCommand(ref CMINVOKECOMMANDINFO pici);
        [PreserveSig]
        void GetCommandString(IntPtr idCmd, uint uType, IntPtr pReserved, [MarshalAs(UnmanagedType.LPStr)] out String pszName, uint cchMax);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("547BF91C-430F-4B1B-A569-2BCF1D8875A9")]
    public interface IContextMenuInit
    {
        void SetObjects(uint cObjects, [In, MarshalAs(UnmanagedType.IUnknown)] ref object ppUnk);
    }

    [ComImport, Guid("8C87E224-F3FC-11D3-B299-00104B091E6B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEventManager
    {
        void RegisterSubscription(ref Guid riid, IntPtr pItf, out uint cookie);
        void RevokeSubscription(uint cookie);
        void GetEventInterface(ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out Object ppvObject);
    }
}
