namespace DiagnosticPlugin
{
    public static class DbgMsg
    {
        /// <summary>Logs that a buffer was read and its length, not its bytes.</summary>
        public static void DumpBinaryLengthOnly(byte[] buffer, uint length, string title)
        {
            LogDebug.Log.d(title + ": " + length + " bytes");
        }
    }
}
