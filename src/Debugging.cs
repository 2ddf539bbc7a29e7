using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GenericHid
{
    /// <summary>
    /// Describes the result of the last Windows API call for the debug trace.
    /// </summary>
    internal sealed class Debugging
    {
        internal string ResultOfAPICall(string functionName)
        {
            int resultCode = Marshal.GetLastWin32Error();
            return functionName + " Result = " + new Win32Exception(resultCode).Message;
        }
    }
}
