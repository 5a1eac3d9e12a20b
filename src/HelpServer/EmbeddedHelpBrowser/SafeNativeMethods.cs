namespace HelpServer.EmbeddedHelpBrowser
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Reads the native data of the window messages that MainWindow handles.
    /// </summary>
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// The dwData of a WM_COPYDATA message, telling what its payload is.
        /// </summary>
        public enum PredefinedCopyDataSchema
        {
            SpotlightHelp = 1,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Gives the UTF-16 text of the COPYDATASTRUCT that lParam points to, without a trailing
        /// NUL, when its dwData is the schema.
        /// </summary>
        public static bool TryGetPayload(PredefinedCopyDataSchema schema, IntPtr lParam, out string payload)
        {
            var data = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            payload = data.dwData.ToInt64() == (long)schema
                ? Marshal.PtrToStringUni(data.lpData, data.cbData / 2).TrimEnd('\0')
                : null;
            return payload != null;
        }

        /// <summary>
        /// The command of a WM_APPCOMMAND message: the high word of lParam without its device bits,
        /// as GET_APPCOMMAND_LPARAM.
        /// </summary>
        public static int GetAppCommandLParam(IntPtr lParam)
        {
            return (int)((lParam.ToInt64() >> 16) & 0x0FFF);
        }
    }
}
