using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GenericHid
{
    /// <summary>
    /// Output and helpers shared by the programmers and commanders. In a window run the output
    /// goes to the results list of frm; in a batch run it is appended to the report file in the
    /// working folder.
    /// </summary>
    internal static class Common
    {
        public const string ReportFileName = "Result_Report_File.txt";

        public static frmMain frm;
        public static bool HideDisplay;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeMessage
        {
            public IntPtr hWnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        private const uint WM_MOUSEFIRST = 0x0200;
        private const uint WM_MOUSELAST = 0x020D;
        private const uint PM_REMOVE = 1;

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        /// <summary>
        /// Adds text as a new line. Nothing is shown while HideDisplay is set, unless evenIfHidden.
        /// </summary>
        public static void DisplayResultNextLine(string text, bool evenIfHidden = false)
        {
            if (HideDisplay && !evenIfHidden) return;
            if (globals.guiIndicator)
            {
                frm?.MyMarshalDataToForm(frmMain.FormActions.AddItemToListBoxNextLine, text);
            }
            else
            {
                // The report starts a new line before each entry but the first, so that text
                // added on the same line stays on it.
                bool hasText = File.Exists(ReportFileName) && new FileInfo(ReportFileName).Length > 0;
                File.AppendAllText(ReportFileName, (hasText ? Environment.NewLine : "") + text);
            }
        }

        /// <summary>
        /// Appends text to the last line, as progress output. The reset retries pass evenIfHidden.
        /// </summary>
        public static void DisplayResultSameLine(string text, bool evenIfHidden = false)
        {
            if (HideDisplay && !evenIfHidden) return;
            if (globals.guiIndicator)
            {
                frm?.MyMarshalDataToForm(frmMain.FormActions.AddItemToListBoxSameLine, text);
            }
            else
            {
                File.AppendAllText(ReportFileName, text);
            }
        }

        /// <summary>
        /// Shows the module and the exception: a message box in a window run, a report line in a
        /// batch run, where nobody would close the box.
        /// </summary>
        public static void HandleException(string moduleName, Exception e)
        {
            if (globals.guiIndicator)
                frmMain.DisplayException(moduleName, e);
            else
                DisplayResultNextLine("Exception: " + e.Message + " Module: " + moduleName, true);
        }

        /// <summary>
        /// Removes the mouse messages queued for this thread.
        /// </summary>
        public static void FlushMouseMessages()
        {
            NativeMessage msg;
            while (PeekMessage(out msg, IntPtr.Zero, WM_MOUSEFIRST, WM_MOUSELAST, PM_REMOVE))
            {
            }
        }

        /// <summary>
        /// 16-bit running sum of the first length bytes, as the flash header stores it. The
        /// callers always pass isByteSum true.
        /// </summary>
        public static ushort CalculateChecksum(byte[] data, long length, bool isByteSum)
        {
            ushort checksum = 0;
            for (long i = 0; i < length; i++) checksum += data[i];
            return checksum;
        }

        /// <summary>
        /// The COM port names of the USB serial devices with this vendor and product ID, from the
        /// device parameters under HKLM\SYSTEM\CurrentControlSet\Enum. Empty when none is found.
        /// </summary>
        public static List<string> ComPortNames(string vid, string pid)
        {
            Regex pattern = new Regex(string.Format("^VID_{0}.PID_{1}", vid, pid), RegexOptions.IgnoreCase);
            List<string> comports = new List<string>();
            RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (enumKey == null) return comports;
            foreach (string busName in enumKey.GetSubKeyNames())
            {
                RegistryKey busKey = enumKey.OpenSubKey(busName);
                if (busKey == null) continue;
                foreach (string deviceName in busKey.GetSubKeyNames())
                {
                    if (!pattern.IsMatch(deviceName)) continue;
                    RegistryKey deviceKey = busKey.OpenSubKey(deviceName);
                    foreach (string instanceName in deviceKey.GetSubKeyNames())
                    {
                        RegistryKey parametersKey = deviceKey.OpenSubKey(instanceName + @"\Device Parameters");
                        string portName = parametersKey?.GetValue("PortName") as string;
                        if (!string.IsNullOrEmpty(portName)) comports.Add(portName);
                    }
                }
            }
            return comports;
        }

        /// <summary>
        /// The bytes in hex, separated by spaces, for the debug trace.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }
    }
}
