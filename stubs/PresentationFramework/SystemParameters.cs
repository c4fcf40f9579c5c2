// Stands in for WPF's System.Windows.SystemParameters (PresentationFramework, absent from Mono): HighContrast only.
namespace System.Windows
{
    public static class SystemParameters
    {
        /// <summary>
        /// Whether the desktop uses a high-contrast scheme: this machine has no such setting, so
        /// false.
        /// </summary>
        public static bool HighContrast
        {
            get { return false; }
        }
    }
}
