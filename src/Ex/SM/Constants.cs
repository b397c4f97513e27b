namespace Melvenor.ScanApp.Ex.SM
{
    public static class SSource
    {
        public const short SS_FLATBED = 0;
        public const short SS_ADF_SIMPLEX = 1;
        /// <summary>
        /// In duplex the feeder delivers both sides of each sheet.
        /// </summary>
        public const short SS_ADF_DUPLEX = 2;
    }

    /// <summary>TWAIN pixel types.</summary>
    public static class SC
    {
        public const short SC_Black = 0;
        public const short SC_Gray = 1;
        public const short SC_Color = 2;
    }

    /// <summary>
    /// Each value equals its dpi.
    /// </summary>
    public static class FBLV
    {
        public const short FBLV_75 = 75;
        public const short FBLV_100 = 100;
        public const short FBLV_150 = 150;
        public const short FBLV_300 = 300;
        public const short FBLV_600 = 600;
        public const short FBLV_1200 = 1200;
    }

    /// <summary>TWAIN supported sizes.</summary>
    public static class PageRange
    {
        public const short PageRange_NONE = 0;
        public const short PageRange_A4 = 1;
        public const short PageRange_JISB5 = 2;
        public const short PageRange_USLETTER = 3;
        public const short PageRange_LEGAL = 4;
        public const short PageRange_A5 = 5;
        public const short PageRange_EXECUTIVE = 10;
        public const short PageRange_A6 = 13;
        public const short PageRange_JISB6 = 39;
    }
}
