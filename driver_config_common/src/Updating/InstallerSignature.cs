/*
 * Fills the native WinTrust structures for one file path and calls WinVerifyTrust with no window
 * and no UI. The returned status becomes a bool, and the unmanaged copy of the file info is freed
 * on every path, including exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace driver_config_common.src.Updating
{
    /// <summary>
    /// Checks a downloaded installer's Authenticode signature with Windows' trust provider before
    /// it is run: the file must be signed, unchanged since signing, and chain to a trusted root.
    /// </summary>
    internal static class InstallerSignature
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// No trust dialog is shown, and no certificate revocation lookup is requested.
        /// </summary>
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;

        /// <summary>
        /// Both structs mirror native layouts field for field, and cbStruct carries each size, so
        /// field order and types must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            /// <summary>
            /// Points at an unmanaged copy of WinTrustFileInfo, the union member that dwUnionChoice
            /// = WTD_CHOICE_FILE selects.
            /// </summary>
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        public static bool IsTrusted(string path)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = path };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                // false because the freshly allocated block holds no earlier structure to release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile
                };
                // Only a zero status counts as trusted; any other code, such as for an unsigned or
                // altered file, gives false.
                return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, ref data) == 0;
            }
            finally
            {
                // Releases the path string that StructureToPtr marshalled, which FreeHGlobal does
                // not release; it must run before the block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
