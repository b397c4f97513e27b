using System.IO;

namespace Melvenor.ScanApp.Data
{
    public static class StaticData
    {
        public static string ImageFolder;
        /// <summary>
        /// A one-PDF run builds its PDF here, and EndRun copies it to ImageFolder.
        /// </summary>
        public static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "ScanApp");
    }
}
