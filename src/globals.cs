namespace GenericHid
{
    /*
     * This Class is used to store the settings of the program.
     */
    internal static class globals
    {
        /// <summary>
        /// A single process-wide flag read and written without locking, so it should be set once at
        /// startup before work starts on other threads.
        /// </summary>
        public static bool guiIndicator;

    }
}
