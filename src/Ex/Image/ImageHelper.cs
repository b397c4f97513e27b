using Melvenor.ScanApp.Data;
using Melvenor.ScanApp.Ex.SM;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Melvenor.ScanApp.Ex.Image
{
    public static class ImageHelper
    {
        /// <summary>
        /// This is static, so it outlives a run, which lets a later one-PDF run append to the same
        /// file.
        /// </summary>
        public static string tmpPdfFile = string.Empty;
        public static List<string> savedFiles = new List<string>();
        private static readonly string[] extensions = { ".jpg", ".bmp", ".pdf", ".png", ".tif" };
        private static readonly ImageFormat[] formats = { ImageFormat.Jpeg, ImageFormat.Bmp, null, ImageFormat.Png, ImageFormat.Tiff };

        /// <summary>
        /// Brings a scanned page to the output dpi, rotation and colour, and saves it unless the run
        /// is a preview.
        /// </summary>
        public static Bitmap ProcessPage(Bitmap page, ScanData data)
        {
            if (data.IsChangeDPI)
            {
                // A positive ZoomData multiplies and a negative one divides: -2 gives 0.5, so
                // 1240x1753 becomes 620x876.
                double zoom = data.ZoomData > 0 ? data.ZoomData : -1.0 / data.ZoomData;
                Bitmap scaled = new Bitmap((int)(page.Width * zoom), (int)(page.Height * zoom));
                using (Graphics graphics = Graphics.FromImage(scaled))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(page, 0, 0, scaled.Width, scaled.Height);
                }
                // The input bitmap is disposed here, so callers must keep only the returned one.
                page.Dispose();
                page = scaled;
            }
            // Rotate holds a RotateFlipType value, where 1 turns the page 90 degrees clockwise.
            page.RotateFlip((RotateFlipType)data.Rotate);
            if (data.ColorMode == 2)
                Filter(page, false, data.Threshold);
            if (data.DoSharp)
                Filter(page, true, 0);
            // This is set after scaling so saved files report the output dpi, not the scan dpi.
            page.SetResolution(data.OutDpi, data.OutDpi);
            if (!data.IsPreview)
                Save(page, data);
            return page;
        }

        /// <summary>Sharpens with the 3x3 Laplacian kernel, or sets each pixel black or white by the threshold.</summary>
        private static void Filter(Bitmap page, bool sharpen, int threshold)
        {
            // Forcing 32bpp ARGB makes every pixel 4 bytes in B, G, R, A order.
            BitmapData bits = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int stride = bits.Stride;
            byte[] source = new byte[stride * page.Height];
            Marshal.Copy(bits.Scan0, source, 0, source.Length);
            // Sharpening reads only from the untouched copy, so a changed pixel never feeds its
            // neighbours.
            byte[] result = (byte[])source.Clone();
            for (int i = 0; i < source.Length; i++)
            {
                int x = i % stride / 4, y = i / stride;
                // The alpha byte is left as it is.
                if (i % 4 == 3)
                    continue;
                if (!sharpen)
                    result[i] = source[i - i % 4 + 1] >= threshold ? (byte)255 : (byte)0;
                else if (x > 0 && y > 0 && x < page.Width - 1 && y < page.Height - 1)
                    result[i] = (byte)Math.Max(0, Math.Min(255, 5 * source[i] - source[i - 4] - source[i + 4] - source[i - stride] - source[i + stride]));
            }
            Marshal.Copy(result, 0, bits.Scan0, result.Length);
            page.UnlockBits(bits);
        }

        private static void Save(Bitmap page, ScanData data)
        {
            if (data.OnePdf)
            {
                // A new PDF is started when appending is off or the temp file is gone.
                bool append = data.InsertToOnePdf && File.Exists(tmpPdfFile);
                if (!append)
                    tmpPdfFile = Path.Combine(StaticData.TempFolder, Path.GetFileName(NewFile(".pdf")));
                AddPdfPage(tmpPdfFile, page, append);
                // Later pages of this run append to the same PDF.
                data.InsertToOnePdf = true;
                return;
            }
            // Format indexes both arrays: 0 jpg, 1 bmp, 2 pdf, 3 png, 4 tif; pdf has no
            // ImageFormat.
            string file = NewFile(extensions[data.Format]);
            if (data.Format == 2)
                AddPdfPage(file, page, false);
            else if (data.Format == 0)
                File.WriteAllBytes(file, Jpeg(page));
            else
                page.Save(file, formats[data.Format]);
            savedFiles.Add(file);
        }

        /// <summary>When a one-PDF run ends, its PDF goes into the image folder under the name it was started with.</summary>
        public static void EndRun(ScanData data)
        {
            if (!data.OnePdf || !File.Exists(tmpPdfFile))
                return;
            string file = Path.Combine(StaticData.ImageFolder, Path.GetFileName(tmpPdfFile));
            // Overwriting lets a run that appended replace the copy left by the earlier run.
            File.Copy(tmpPdfFile, file, true);
            savedFiles.Add(file);
        }

        private static string NewFile(string extension)
        {
            Directory.CreateDirectory(StaticData.ImageFolder);
            string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_");
            // Files saved in the same second get _1, _2 and so on.
            for (int i = 1; ; i++)
            {
                string file = Path.Combine(StaticData.ImageFolder, stamp + i + extension);
                if (!File.Exists(file))
                    return file;
            }
        }

        /// <summary>The page as a JPEG whose JFIF header carries its dpi, which Mono's encoder leaves out.</summary>
        private static byte[] Jpeg(Bitmap page)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                page.Save(stream, ImageFormat.Jpeg);
                byte[] jpeg = stream.ToArray();
                int dpi = (int)page.HorizontalResolution;
                // After SOI and the APP0 marker and length, bytes 6-7 start "JFIF". Byte 13 is the
                // units, where 1 means dots per inch. Bytes 14-17 are X and Y density, big-endian:
                // 300 dpi gives 0x01 0x2C.
                if (jpeg[6] == 'J' && jpeg[7] == 'F')
                {
                    jpeg[13] = 1;
                    jpeg[14] = jpeg[16] = (byte)(dpi >> 8);
                    jpeg[15] = jpeg[17] = (byte)dpi;
                }
                return jpeg;
            }
        }

        private static void AddPdfPage(string file, Bitmap page, bool append)
        {
            using (PdfDocument document = append ? PdfReader.Open(file, PdfDocumentOpenMode.Modify) : new PdfDocument())
            using (MemoryStream stream = new MemoryStream(Jpeg(page)))
            {
                using (XImage image = XImage.FromStream(stream))
                {
                    PdfPage pdfPage = document.AddPage();
                    // The page size is the image size in points: 620 px at 75 dpi is 595.2 pt,
                    // which is 8.27 in.
                    pdfPage.Width = XUnit.FromPoint(image.PointWidth);
                    pdfPage.Height = XUnit.FromPoint(image.PointHeight);
                    using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                        graphics.DrawImage(image, 0, 0);
                }
                // The PDF is saved back to the file it was opened from.
                document.Save(file);
            }
        }
    }
}
