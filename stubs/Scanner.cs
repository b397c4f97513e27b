// Stand-in for the TWAIN source manager and the scanner behind it, a device that is not rebuilt here.
// Its paper is the image files in the folder that SCANNER_PAGES names, in name order, each one side
// of a sheet: the flatbed scans the first, the feeder the fronts (1, 3, 5, ...) or, in duplex, every
// file. Each page is stretched over the requested area at the requested dpi, in colour or grey.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Twain
{
    public enum TwainMessage { None, XferReady }

    public class DataSource
    {
        // Supported sizes by their TWSS numbers, in inches; 0 (none) is the whole flatbed glass.
        private static readonly Dictionary<short, SizeF> sizes = new Dictionary<short, SizeF>
        {
            { 0, new SizeF(8.5f, 11.7f) }, { 1, new SizeF(8.27f, 11.69f) }, { 2, new SizeF(7.17f, 10.12f) },
            { 3, new SizeF(8.5f, 11f) }, { 4, new SizeF(8.5f, 14f) }, { 5, new SizeF(5.83f, 8.27f) },
            { 10, new SizeF(7.25f, 10.5f) }, { 13, new SizeF(4.13f, 5.83f) }, { 39, new SizeF(5.04f, 7.17f) }
        };
        private readonly IntPtr window;
        private Queue<string> sheets;
        private int ready;

        public short PixelType, Resolution, SupportedSize, XferCount;
        public SizeF Frame;
        public bool FeederEnabled, Duplex;
        public float Gamma = 1;
        public int Contrast, Brightness;

        public DataSource(IntPtr hwnd)
        {
            this.window = hwnd;
        }

        public bool PaperLoaded
        {
            get { return this.Sheets().Any(); }
        }

        private IEnumerable<string> Sheets()
        {
            string folder = Environment.GetEnvironmentVariable("SCANNER_PAGES");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new string[0];
            IEnumerable<string> files = Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal);
            return !this.FeederEnabled ? files.Take(1) : this.Duplex ? files : files.Where((f, i) => i % 2 == 0);
        }

        // The source posts to the application's window, whose message loop then asks it for events.
        public void Enable()
        {
            this.sheets = new Queue<string>(this.XferCount > 0 ? this.Sheets().Take(this.XferCount) : this.Sheets());
            this.ready = 1;
            Control.FromHandle(this.window).BeginInvoke(new MethodInvoker(() => { }));
        }

        public TwainMessage ProcessEvent(ref Message m)
        {
            return Interlocked.Exchange(ref this.ready, 0) == 1 ? TwainMessage.XferReady : TwainMessage.None;
        }

        public Bitmap Transfer(out int pending)
        {
            string file = this.sheets.Dequeue();
            pending = this.sheets.Count;
            SizeF inches = this.Frame.IsEmpty ? sizes[this.SupportedSize] : this.Frame;
            Bitmap page = new Bitmap((int)Math.Round(inches.Width * this.Resolution), (int)Math.Round(inches.Height * this.Resolution));
            page.SetResolution(this.Resolution, this.Resolution);
            float contrast = 1 + this.Contrast / 100f;
            float[] grey = { 0.299f, 0.587f, 0.114f };
            ColorMatrix matrix = new ColorMatrix();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    matrix[i, j] = (this.PixelType == 2 ? (i == j ? 1 : 0) : grey[i]) * contrast;
                matrix[4, i] = this.Brightness / 100f + (1 - contrast) / 2;
            }
            using (Image paper = Image.FromFile(file))
            using (Graphics g = Graphics.FromImage(page))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                g.Clear(Color.White);
                attributes.SetColorMatrix(matrix);
                attributes.SetGamma(this.Gamma);
                g.DrawImage(paper, new Rectangle(0, 0, page.Width, page.Height), 0, 0, paper.Width, paper.Height, GraphicsUnit.Pixel, attributes);
            }
            return page;
        }

        public void Disable()
        {
            this.ready = 0;
        }

        public void Close()
        {
            this.sheets = null;
        }
    }
}
