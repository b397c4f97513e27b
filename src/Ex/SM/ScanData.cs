using System.Drawing;

namespace Melvenor.ScanApp.Ex.SM
{
    /// <summary>
    /// This holds the settings for one run. ProcessPage and Save change InsertToOnePdf while it
    /// runs.
    /// </summary>
    public class ScanData
    {
        /// <summary>
        /// ZoomData is signed, where a negative value divides the size instead of multiplying it.
        /// </summary>
        public short Source, PixelType, DPI, PageSize, XferCount, ZoomData;
        public bool IsUserSetRange, IsChangeDPI, IsPreview, DoSharp, OnePdf, InsertToOnePdf;
        public Size SzPix;
        /// <summary>
        /// Format indexes ImageHelper's extension list, and ColorMode 2 is black and white.
        /// </summary>
        public int Rotate, OutDpi, Format, ColorMode;
        public float Gamma;
        public int Threshold, Contrast, Brightness;

        /// <param name="unit">Always inches (0), the only unit the page sizes and szPix use.</param>
        public ScanData(short source, short pixelType, short dpi, short pageSize, short unit, short xferCount, bool isUserSetRange, Size szPix, bool isChangeDPI, short zoomData, int rotate, int outDpi, int format, int colorMode, bool isPreview, bool doSharp, bool onePdf, bool insertToOnePdf)
        {
            this.Source = source;
            this.PixelType = pixelType;
            this.DPI = dpi;
            this.PageSize = pageSize;
            this.XferCount = xferCount;
            this.IsUserSetRange = isUserSetRange;
            this.SzPix = szPix;
            this.IsChangeDPI = isChangeDPI;
            this.ZoomData = zoomData;
            this.Rotate = rotate;
            this.OutDpi = outDpi;
            this.Format = format;
            this.ColorMode = colorMode;
            this.IsPreview = isPreview;
            this.DoSharp = doSharp;
            this.OnePdf = onePdf;
            // Save sets this to true after the first page of a one-PDF run.
            this.InsertToOnePdf = insertToOnePdf;
        }

        /// <param name="colorChange">Not used by this scanner.</param>
        /// <param name="sd">Not used by this scanner.</param>
        public void SetConfig(float gamma, int threshold, int contrast, int brightness, int colorChange, int sd)
        {
            this.Gamma = gamma;
            this.Threshold = threshold;
            this.Contrast = contrast;
            this.Brightness = brightness;
        }
    }
}
