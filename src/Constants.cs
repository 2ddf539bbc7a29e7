namespace GenericHid
{
    /// <summary>
    /// Windows message values used by frmMain to watch device changes.
    /// </summary>
    internal static class Constants
    {
        internal const int WM_DEVICECHANGE = 0x0219;
        internal const int DBT_DEVICEARRIVAL = 0x8000;
        internal const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        internal const int DBT_DEVNODES_CHANGED = 0x0007;
    }
}
