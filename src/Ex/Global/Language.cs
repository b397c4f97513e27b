namespace Melvenor.ScanApp.Ex.Global
{
    /// <summary>
    /// Tests compare message boxes and the status label against these exact constants.
    /// </summary>
    public static class Language
    {
        public const string Hint = "ScanApp";
        public const string HintMsg14 = "PDF cannot be saved at 1200 dpi.";
        public const string HintMsg16 = "Preview works only on the flatbed.";
        public const string HintMsg18 = "The custom width and height must be numbers.";
        public const string HintMsg19 = "The custom width must be 1 to 8.5 inches and the height 1 to 11.7 inches.";
        public const string HintMsg20 = "No image folder is set (ImageFolder in ScanApp.exe.config).";
        public const string HintMsg21 = "No mail address is set (Mail in ScanApp.exe.config).";
        public const string HintMsg31 = "Add the pages to the last PDF?";
        public const string HintMsg36 = "The feeder cannot scan at 1200 dpi.";
        public const string Previewing = "Previewing...";
        public const string Scanning = "Scanning...";
        /// <summary>
        /// A format string where {0} is the page count of the run.
        /// </summary>
        public const string Done = "Done: {0} page(s)";
        public const string TimeOut = "The scanner did not answer in time.";
        public const string NoPaper = "There is no paper in the scanner.";
        /// <summary>
        /// This is a prefix, and the error text follows it.
        /// </summary>
        public const string ScanFailed = "The scan failed: ";
        /// <summary>
        /// This is a prefix, and the error text follows it.
        /// </summary>
        public const string MailFailed = "The mail could not be sent: ";
    }
}
