namespace Entity
{
    /// <summary>
    /// Defines Category Type Enum
    /// </summary>
    public static class FileAndPrinterEnum
    {
        /// <summary>
        /// Values used for SharedObjectInfo.Type.
        /// </summary>
        public const string SHARED_FOLDER = "SharedFolder";
        public const string SHARED_PRINTER = "SharedPrinter";
    }
}
