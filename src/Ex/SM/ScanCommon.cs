using Melvenor.ScanApp.Ex.Global;
using Melvenor.ScanApp.Ex.Image;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Twain;

namespace Melvenor.ScanApp.Ex.SM
{
    /// <summary>
    /// Drives the scanner as a TWAIN application does: capabilities set from ScanData, the source
    /// enabled, window messages handed to it until it has pages ready, then the pages transferred
    /// one at a time and processed by ImageHelper. Everything is reported through PassDataBetweenForm.
    /// </summary>
    public class ScanCommon : IMessageFilter
    {
        public delegate void PassDataBetweenFormHandler(object sender, PassDataEventArgs e);

        public event PassDataBetweenFormHandler PassDataBetweenForm;

        private readonly DataSource source;
        private ScanData data;

        public ScanCommon(IntPtr hwnd)
        {
            this.source = new DataSource(hwnd);
        }

        public void AddMessageFilter()
        {
            Application.AddMessageFilter(this);
        }

        public void StartScan(ScanData data)
        {
            this.data = data;
            ImageHelper.savedFiles.Clear();
            try
            {
                this.source.PixelType = data.PixelType;
                this.source.Resolution = data.DPI;
                this.source.SupportedSize = data.PageSize;
                if (data.IsUserSetRange)
                    this.source.Frame = new SizeF((float)data.SzPix.Width / data.DPI, (float)data.SzPix.Height / data.DPI);
                this.source.FeederEnabled = data.Source != SSource.SS_FLATBED;
                this.source.Duplex = data.Source == SSource.SS_ADF_DUPLEX;
                this.source.XferCount = data.XferCount;
                this.source.Gamma = data.Gamma;
                this.source.Contrast = data.Contrast;
                this.source.Brightness = data.Brightness;
                if (!this.source.PaperLoaded)
                    this.Report(new PassDataEventArgs(Language.NoPaper));
                else
                    this.source.Enable();
            }
            catch (Exception ex)
            {
                this.Fail(ex);
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            // The source answers whichever message comes next; that message still goes to its window.
            if (this.source.ProcessEvent(ref m) == TwainMessage.XferReady)
                Task.Run(new Action(this.TransferPages));
            return false;
        }

        private void TransferPages()
        {
            try
            {
                int pending;
                do
                {
                    Bitmap page = this.source.Transfer(out pending);
                    this.Report(new PassDataEventArgs("process"));
                    this.Report(new PassDataEventArgs("image", ImageHelper.ProcessPage(page, this.data)));
                }
                while (pending != 0);
                this.Report(new PassDataEventArgs("xferend"));
                ImageHelper.EndRun(this.data);
                this.Report(new PassDataEventArgs("end"));
            }
            catch (Exception ex)
            {
                this.Fail(ex);
            }
        }

        private void Fail(Exception ex)
        {
            LogHelper.Init().WriterLog(ex.ToString());
            this.Report(new PassDataEventArgs(Language.ScanFailed + ex.Message));
        }

        private void Report(PassDataEventArgs e)
        {
            if (this.PassDataBetweenForm != null)
                this.PassDataBetweenForm(this, e);
        }

        /// <summary>Ends the run: the source is disabled and closed, and no more messages go to it.</summary>
        public void EndScan()
        {
            Application.RemoveMessageFilter(this);
            this.source.Disable();
            this.source.Close();
        }
    }
}
