namespace DBModels.ViewModels
{
    /// <summary>
    /// Retries of a request for information from the device; the same three as every other
    /// bridge command of the plug-in.
    /// </summary>
    public enum EMsgType : byte
    {
        CMD_INFO = 3
    }

    public static class ObjectModel
    {
        /// <summary>
        /// Bridge timeout of a descriptor read; the same as the other descriptor requests
        /// (crossover, compressor).
        /// </summary>
        public enum EDescriptorAccessType : byte
        {
            SET_GET = 20
        }
    }
}
