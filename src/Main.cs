/*
 * Runs a scanner window: the preview and scan buttons turn the combo box choices into a ScanData,
 * then start ScanCommon.StartScan on a Task. While the scan runs, DoWork, ProcessProgress and
 * ProgressChanged move tProgressBar1 forward in random steps. ScanCommon reports back through
 * PassDataBetweenForm, and scan_PassDataBetweenForm moves that report to the UI thread. There it
 * shows each page, records the end of the transfer, or ends the run through EndingScan,
 * StopProgressBar and the button helpers; a finished scan can also mail the saved files. The flags
 * msgfilterM, isDataTransferEnd, bCancelled, bImageProcess and iTimeOutCount are shared by the
 * click handlers, the worker and the event handler, and are reset when a run starts.
 */
using DSkin.Forms;
using Melvenor.ScanApp.Data;
using Melvenor.ScanApp.Ex;
using Melvenor.ScanApp.Ex.Global;
using Melvenor.ScanApp.Ex.Image;
using Melvenor.ScanApp.Ex.SM;
using Melvenor.ScanApp.Modle;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Forms;
using SM = Melvenor.ScanApp.Ex.SM;

namespace Melvenor.ScanApp
{
    public partial class Main : DSkinForm
    {
        /// <summary>
        /// Filled once in the constructor. An ImageDetail of "0" makes isOutputFolder true, which
        /// skips the Mail check at scan start and the mail after a finished scan.
        /// </summary>
        private FormConfig formConfig;
        /// <summary>
        /// Keeps the last validated custom width and height (CX, CY) from dSkinTextBox_x and
        /// dSkinTextBox_y, and they stay set across runs.
        /// </summary>
        private BaseConfig baseConfig = new BaseConfig();
        private AdvConfig advConfig;
        private ScanCommon scan;
        /// <summary>
        /// The bitmap now shown, owned by this form. ImageSourceDispose releases it before each
        /// replacement.
        /// </summary>
        private Bitmap image_Source;
        /// <summary>
        /// Ratio of displayed pixels to source pixels. SetMaxZoom and the rotate handlers set it,
        /// and it is shown as a percent after each page.
        /// </summary>
        private double imageZoom = 1.0;
        /// <summary>
        /// IsSP is set when any run starts and decides whether the rotate handlers refit the image.
        /// isSM is true for scan and false for preview, and ScanData gets it inverted. msgfilterM
        /// marks a run in progress from its start until EndingScan.
        /// </summary>
        private bool IsSP, isChange, isOutputFolder, isSM, msgfilterM, isDataTransferEnd, isChangeDPI, isUserSetRange;
        /// <summary>
        /// bCancelled stops ProgressChanged from firing the timeout twice. bImageProcess holds the
        /// timeout off between a "process" and an "image" message. The two one-PDF flags drive the
        /// append choice in the scan handler.
        /// </summary>
        private bool bCancelled, bImageProcess, isInsertToOnePdf, isFirstTimeInsertToOnePdf = true;
        /// <summary>
        /// zoom_Data changes only for resolution indexes 0, 1 and 5; for other indexes it keeps its
        /// old value, but isChangeDPI is false then. picDpi is set only by the scan handler.
        /// </summary>
        private short zoom_Data, picDpi;
        /// <summary>
        /// Pixel size of a custom area, computed only for area index 8. For other areas the last
        /// computed value is still logged and passed to ScanData.
        /// </summary>
        private Size szPix;
        /// <summary>
        /// nScanPage counts the pages delivered in the current run. iTimeOutCount counts
        /// ProgressChanged reports since the run started.
        /// </summary>
        private int nScanPage, iTimeOutCount, picMode;
        /// <summary>
        /// Milliseconds ProcessProgress waits between steps: the first value for resolution indexes
        /// 0 to 3, the second for the higher ones.
        /// </summary>
        private int waitTime_300dpi = 300, waitTime_600dpi = 600;

        public Main()
        {
            this.InitializeComponent();
            // int.Parse and float.Parse throw on a missing or non-numeric value, so every key read
            // here must exist. GAMMA is parsed with the invariant culture, so it needs a dot
            // decimal separator on any locale; the integer keys use the current culture.
            NameValueCollection settings = ConfigurationManager.AppSettings;
            this.formConfig = new FormConfig { ImageDetail = settings["ImageDetail"], ImageFolder = settings["ImageFolder"], Mail = settings["Mail"] };
            this.advConfig = new AdvConfig { GAMMA = float.Parse(settings["GAMMA"], System.Globalization.CultureInfo.InvariantCulture), FZ = int.Parse(settings["FZ"]), DBD = int.Parse(settings["DBD"]), LD = int.Parse(settings["LD"]), ColorChange = int.Parse(settings["ColorChange"]), SD = int.Parse(settings["SD"]) };
            foreach (ComboBox box in new ComboBox[] { this.dSkinComboBox_smms, this.dSkinComboBox_smqy, this.dSkinComboBox_scms, this.dSkinComboBox_qww, this.dSkinComboBox_xz, this.dSkinComboBox_gs })
                box.SelectedIndex = 0;
            // Index 3 maps to FBLV_300 in both run handlers, the same value as their default
            // branch.
            this.dSkinComboBox_fblv.SelectedIndex = 3;
        }

        /// <summary>
        /// Rotates a copy of the shown image a quarter turn clockwise and makes the copy the new
        /// source. The zoom is worked out again only once a run has set IsSP; before that, the old
        /// imageZoom is applied to the swapped dimensions. Example: a 1000 x 2000 source becomes
        /// 2000 x 1000.
        /// </summary>
        private void toolStripButton_r90_Click(object sender, EventArgs e)
        {
     LogHelper.Init().WriterLog("toolStripButton_r90_Click,start");
            try
         {
   // The copy must be made first, because the current image is disposed two lines later.
   Bitmap bitmap = new Bitmap(this.pictureBox1.Image);
         bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
     this.ImageSourceDispose();
          this.image_Source = bitmap;
     this.pictureBox1.Image.Dispose();
        this.pictureBox1.Image = bitmap;
        this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
   if (this.IsSP)
        {
  // Asks whether the panel is taller than the image would be at full panel width. If so, width
  // limits the fit and 20 pixels are held back; if not, height limits it. Example: panel 800 x
  // 600, image 2000 x 1000: 800 / 2.0 = 400 < 600, so zoom = 780 / 2000 = 0.39.
  if (this.dSkinPanel_Center_right.Size.Height > this.dSkinPanel_Center_right.Size.Width / ((double)this.image_Source.Width / this.image_Source.Height))
     this.imageZoom = (double)(this.dSkinPanel_Center_right.Size.Width - 20) / this.image_Source.Width;
   else
     this.imageZoom = (double)this.dSkinPanel_Center_right.Size.Height / this.image_Source.Height;
    }
           this.pictureBox1.Height = Convert.ToInt32(this.image_Source.Height * this.imageZoom);
        this.pictureBox1.Width = Convert.ToInt32(this.image_Source.Width * this.imageZoom);
           // Centres the box horizontally: in the example, (800 - 780) / 2 = 10.
           this.pictureBox1.Margin = new Padding((this.dSkinPanel_Center_right.Width - this.pictureBox1.Width) / 2, 0, 0, 0);
       this.ClearRange();
              // isChange marks the shown image as edited since the scan; the scan handler resets
              // it to false.
              this.isChange = true;
            }
            catch (ArgumentException ex)
            {
           LogHelper.Init().WriterLog(ex.ToString());
        MessageBox.Show(ex.ToString(), Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
     }
     catch (Exception ex)
            {
    LogHelper.Init().WriterLog(ex.ToString());
          MessageBox.Show(ex.ToString(), Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }
 LogHelper.Init().WriterLog("toolStripButton_r90_Click,end");
        }

        /// <summary>
        /// Same steps as the clockwise handler, but turns the image a quarter turn the other way
        /// with Rotate270FlipNone.
        /// </summary>
        private void toolStripButton_l90_Click(object sender, EventArgs e)
        {
     LogHelper.Init().WriterLog("toolStripButton_l90_Click,start");
     try
      {
    Bitmap bitmap = new Bitmap(this.pictureBox1.Image);
            bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
  this.ImageSourceDispose();
  this.image_Source = bitmap;
   this.pictureBox1.Image.Dispose();
  this.pictureBox1.Image = bitmap;
   this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                if (this.IsSP)
    {
 if (this.dSkinPanel_Center_right.Size.Height > this.dSkinPanel_Center_right.Size.Width / ((double)this.image_Source.Width / this.image_Source.Height))
   this.imageZoom = (double)(this.dSkinPanel_Center_right.Size.Width - 20) / this.image_Source.Width;
    else
    this.imageZoom = (double)this.dSkinPanel_Center_right.Size.Height / this.image_Source.Height;
 }
              this.pictureBox1.Height = Convert.ToInt32(this.image_Source.Height * this.imageZoom);
    this.pictureBox1.Width = Convert.ToInt32(this.image_Source.Width * this.imageZoom);
      this.pictureBox1.Margin = new Padding((this.dSkinPanel_Center_right.Width - this.pictureBox1.Width) / 2, 0, 0, 0);
      this.ClearRange();
                this.isChange = true;
            }
    catch (ArgumentException ex)
            {
      LogHelper.Init().WriterLog(ex.ToString());
         MessageBox.Show(ex.ToString(), Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
     }
            catch (Exception ex)
            {
  LogHelper.Init().WriterLog(ex.ToString());
         MessageBox.Show(ex.ToString(), Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
          LogHelper.Init().WriterLog("toolStripButton_l90_Click,end");
        }

  /// <summary>
  /// Checks the choices, maps each combo to scanner values, starts the progress worker and runs
  /// StartScan on a Task. Unlike the scan handler, it does no folder or mail checks, creates no
  /// temp directory, leaves picMode and picDpi alone, sets isSM false and passes false for both
  /// one-PDF flags.
  /// </summary>
  private void toolStripButton_preview_Click(object sender, EventArgs e)
        {
         short ssource = SM.SSource.SS_FLATBED;
 short DC = 0;
     short DPI = 0;
     short PS = 0;
            int FZ = 0;
            bool doSharp = false;
  short RD = 0;
       LogHelper.Init().WriterLog("toolStripButton_preview_Click,start");
            this.ClearPictureBox();
      try
      {
    // RD is 1 for index 0 and -1 for indexes 1 and 2. Any other index keeps the defaults
    // SS_FLATBED and 0.
    switch (this.dSkinComboBox_smms.SelectedIndex)
      {
     case 0:
     RD = 1;
         ssource = SM.SSource.SS_FLATBED;
   break;
      case 1:
        RD = -1;
              ssource = SM.SSource.SS_ADF_SIMPLEX;
   break;
   case 2:
  RD = -1;
            ssource = SM.SSource.SS_ADF_DUPLEX;
          break;
      }
   // Only SS_FLATBED can be previewed. Other sources return here after the picture box is cleared,
   // but before any button or flag changes.
   if (SM.SSource.SS_FLATBED != ssource)
  {
     MessageBox.Show(Language.HintMsg16, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
     return;
     }
  else
      {
      this.isOutputFolder = this.formConfig.ImageDetail == "0";
        // Index 8 takes a custom area. Both texts must parse, else HintMsg18 shows, and must fall
        // within 1.0 to 8.5 and 1.0 to 11.7, else HintMsg19 shows. Only then are they stored in
        // baseConfig; for example, a width of "9" fails the range check.
        if (this.dSkinComboBox_smqy.SelectedIndex == 8)
    {
   float width = 0.0f;
  float height = 0.0f;
  if (!float.TryParse(this.dSkinTextBox_x.Text, out width) || !float.TryParse(this.dSkinTextBox_y.Text, out height))
    {
       MessageBox.Show(Language.HintMsg18, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
         return;
           }
        if (width < 1.0 || width > 8.5 || (height < 1.0 || height > 11.7))
  {
     MessageBox.Show(Language.HintMsg19, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
       return;
             }
  this.baseConfig.CX = width;
     this.baseConfig.CY = height;
     }
 // From here the buttons stay disabled until scan_PassDataBetweenForm ends the run or the catch
 // below restores them. Passing false leaves the one-PDF box enabled.
 this.IsSP = true;
      this.SetFalseBtn();
   this.SetFalseScanBtn(false);
this.isSM = false;
  this.ShowLoading();
        this.SetMaxZoom();
       this.toolStripLabel_imageInfo.Text = "";
        this.toolStripLabel_imageZoom.Text = "";
  this.toolStripLabel_workState.Text = Language.Previewing;
            // msgfilterM is set when a run starts and cleared by EndingScan, so isDataTransferEnd is
            // reset at the start of every run.
            if (!msgfilterM)
   {
     msgfilterM = true;
        this.isDataTransferEnd = false;
       }
  // Index 2 gives SC_Black, but ScanData receives SC_Gray in that case; the raw combo index is
  // passed as well.
  switch (this.dSkinComboBox_scms.SelectedIndex)
  {
     case 0:
       DC = SM.SC.SC_Color;
  break;
    case 1:
    DC = SM.SC.SC_Gray;
      break;
  case 2:
       DC = SM.SC.SC_Black;
 break;
    default:
   DC = SM.SC.SC_Color;
    break;
     }
 this.isChangeDPI = false;
         // Indexes 0, 1 and 5 scan at one constant and set isChangeDPI with a zoom_Data of -2, -3
         // or 2. The FZ switch below then gives the same index a different constant (FBLV_75,
         // FBLV_100 or FBLV_1200). Indexes 2 to 4 use one constant for both.
         switch (this.dSkinComboBox_fblv.SelectedIndex)
    {
    case 0:
        this.isChangeDPI = true;
           this.zoom_Data = -2;
        DPI = SM.FBLV.FBLV_150;
    break;
     case 1:
       this.isChangeDPI = true;
         this.zoom_Data = -3;
     DPI = SM.FBLV.FBLV_300;
         break;
   case 2:
  DPI = SM.FBLV.FBLV_150;
        break;
 case 3:
   DPI = SM.FBLV.FBLV_300;
 break;
   case 4:
 DPI = SM.FBLV.FBLV_600;
  break;
   case 5:
   this.isChangeDPI = true;
         this.zoom_Data = 2;
       DPI = SM.FBLV.FBLV_600;
        break;
  default:
       DPI = SM.FBLV.FBLV_300;
              break;
    }
   this.isUserSetRange = false;
  switch (this.dSkinComboBox_smqy.SelectedIndex)
   {
    case 0:
       PS = SM.PageRange.PageRange_A4;
              break;
     case 1:
  PS = SM.PageRange.PageRange_A5;
    break;
  case 2:
      PS = SM.PageRange.PageRange_A6;
       break;
     case 3:
     PS = SM.PageRange.PageRange_JISB5;
    break;
            case 4:
 PS = SM.PageRange.PageRange_JISB6;
     break;
  case 5:
    PS = SM.PageRange.PageRange_USLETTER;
 break;
  case 6:
      PS = SM.PageRange.PageRange_EXECUTIVE;
 break;
case 7:
     // Preview reaches this line only with SS_FLATBED, so index 7 always gives PageRange_NONE
     // here.
     PS = SM.SSource.SS_FLATBED != ssource ? SM.PageRange.PageRange_LEGAL : SM.PageRange.PageRange_NONE;
     break;
  case 8:
  this.isUserSetRange = true;
      PS = SM.PageRange.PageRange_NONE;
       // Dimension times DPI, rounded half up by adding 0.5 before truncating. Example: CX 8.5
       // with a DPI value of 300 gives 2550.5, stored as 2550.
       this.szPix.Width = (int) ((double) this.baseConfig.CX * DPI + 0.5);
   this.szPix.Height = (int) ((double) this.baseConfig.CY * DPI + 0.5);
    break;
   default:
   PS = SM.PageRange.PageRange_A4;
   break;
 }
  switch (this.dSkinComboBox_fblv.SelectedIndex)
   {
    case 0:
   FZ = SM.FBLV.FBLV_75;
 break;
       case 1:
  FZ = SM.FBLV.FBLV_100;
    break;
    case 2:
   FZ = SM.FBLV.FBLV_150;
          break;
    case 3:
       FZ = SM.FBLV.FBLV_300;
              break;
      case 4:
   FZ = SM.FBLV.FBLV_600;
     break;
    case 5:
  FZ = SM.FBLV.FBLV_1200;
 break;
     default:
  FZ = SM.FBLV.FBLV_300;
       break;
   }
            // Only indexes 0 and 1 are mapped; doSharp is forced back to false below for any
            // colour index other than 0.
            switch (this.dSkinComboBox_qww.SelectedIndex)
    {
            case 0:
   doSharp = false;
  break;
    case 1:
   doSharp = true;
  break;
  }
  this.nScanPage = 0;
        // RunWorkerAsync throws if bkWorker is still busy, and that exception lands in the catch
        // below before any scanner object is made.
        this.bkWorker.RunWorkerAsync();
  LogHelper.Init().WriterLog(string.Format("startpreview color:{0}, dpi:{1},size:{2}({3},{4}), rotate:{5}, format:{6}, dosharp:{7}", DC, FZ, PS, this.szPix.Width, this.szPix.Height, this.dSkinComboBox_xz.SelectedIndex, this.dSkinComboBox_gs.SelectedIndex, this.dSkinComboBox_qww.SelectedIndex));
         LogHelper.Init().WriterLog(string.Format("adv GAMMA:{0}, FZ:{1},DBD:{2}, LD:{3}, ColorChange:{4}, SD:{5}", this.advConfig.GAMMA, this.advConfig.FZ, this.advConfig.DBD, this.advConfig.LD, this.advConfig.ColorChange, this.advConfig.SD));
              // For preview, the 0 argument and the two trailing false flags are fixed, and !isSM
              // is true.
              ScanData scanData = new ScanData(ssource, DC == SM.SC.SC_Black ? SM.SC.SC_Gray : DC, DPI, PS, 0, RD, this.isUserSetRange, this.szPix, this.isChangeDPI, this.zoom_Data, this.dSkinComboBox_xz.SelectedIndex, FZ, this.dSkinComboBox_gs.SelectedIndex, this.dSkinComboBox_scms.SelectedIndex, !this.isSM, doSharp, false, false);
        scanData.SetConfig(this.advConfig.GAMMA, this.advConfig.FZ, this.advConfig.DBD, this.advConfig.LD, this.advConfig.ColorChange, this.advConfig.SD);
        if (this.dSkinComboBox_scms.SelectedIndex != 0)
   scanData.DoSharp = false;
    // Each run builds a new ScanCommon on this window's handle and wires its event before
    // AddMessageFilter and StartScan.
    this.scan = new ScanCommon(this.Handle);
  this.scan.PassDataBetweenForm += new ScanCommon.PassDataBetweenFormHandler(this.scan_PassDataBetweenForm);
       this.scan.AddMessageFilter();
 // The timeout counters are reset before every run. ProgressChanged only times out while
 // bCancelled and bImageProcess are false.
 this.iTimeOutCount = 0;
   this.bCancelled = false;
   this.bImageProcess = false;
            // The Task runs on the thread pool, so ScanCommon's callbacks can arrive off the UI
            // thread; scan_PassDataBetweenForm handles that with BeginInvoke.
            new Task(myState => {
LogHelper.Init().WriterLog("StartPrview,start");
 this.scan.StartScan((ScanData) myState);
}, scanData).Start();
        }
   }
    catch (Exception ex)
      {
   // Undoes a failed start the same way the event handler ends a run.
   this.EndingScan();
 this.StopProgressBar();
    this.dSkinPanel6.Visible = false;
 this.SetTrueBtn(true);
   this.toolStripLabel_workState.Text = "";
    LogHelper.Init().WriterLog(ex.ToString());
   }
   LogHelper.Init().WriterLog("toolStripButton_preview_Click,end");
        }

        /// <summary>
        /// Picks the next step of up to three points, with an exclusive upper bound. Example: Value
        /// 50 gives Next(50, 54), so 50 to 53. Value 95 gives Next(95, 99), so 95 to 98. Value 99
        /// gives Next(99, 99), so 99.
        /// </summary>
        private int GetProgressRandomValue()
  {
          Random random = new Random();
 if (this.tProgressBar1.Value == this.tProgressBar1.Maximum)
    return this.tProgressBar1.Maximum;
   return random.Next(this.tProgressBar1.Value, this.tProgressBar1.Value + 5 > 99 ? 99 : this.tProgressBar1.Value + 4);
        }

  /// <summary>
  /// Moves the bar partway toward val and never backward. Example: Value 40 and val 90 give
  /// Next(65, 90), so 65 to 89. If Value is already 92, it stays 92. A val at or above Maximum
  /// jumps straight to Maximum.
  /// </summary>
  private int GetProgressRandomValue(int val)
    {
    Random random = new Random();
   if (this.tProgressBar1.Value == this.tProgressBar1.Maximum || val >= this.tProgressBar1.Maximum)
   return this.tProgressBar1.Maximum;
     return this.tProgressBar1.Value >= val ? this.tProgressBar1.Value : random.Next((this.tProgressBar1.Value + val) / 2, val);
    }

        public void DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // ProcessProgress leaves its loop only once cancellation is pending, so it returns -1
            // and marks the work cancelled.
            e.Result = this.ProcessProgress(this.bkWorker, e);
        }

        /// <summary>
        /// Fires the timeout once more than 50 reports have come in while progress is at or below
        /// 70, unless it has already fired or an image is being processed. Example: at resolution
        /// index 3, each report is at least 300 ms apart, so the timeout needs at least about 15
        /// seconds.
        /// </summary>
        public void ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            ++this.iTimeOutCount;
            if (e.ProgressPercentage <= 70 && this.iTimeOutCount > 50 && (!this.bCancelled && !this.bImageProcess))
            {
             this.bCancelled = true;
    // The "timeout" message goes down the handler's error path, which ends the run and shows
    // Language.TimeOut.
    this.scan_PassDataBetweenForm(this, new PassDataEventArgs("timeout"));
                LogHelper.Init().WriterLog("timeOut");
            }
            this.tProgressBar1.Value = e.ProgressPercentage;
        }

        public void CompleteWork(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
        }

        private int GetWaitTime()
   {
      return this.dSkinComboBox_fblv.SelectedIndex <= 3 ? this.waitTime_300dpi : this.waitTime_600dpi;
        }

        private int ProcessProgress(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Each pass picks a random next value. Until "xferend" arrives, only values under 60
            // are reported, so the worker by itself never pushes the bar past 59. Once Value
            // reaches Maximum, Maximum is reported on every pass.
            while (!this.bkWorker.CancellationPending)
            {
                if (this.tProgressBar1.Value < this.tProgressBar1.Maximum)
                {
                    int value = this.GetProgressRandomValue();
                    if (this.isDataTransferEnd || value < 60)
                        this.bkWorker.ReportProgress(value);
                }
                else
                {
                    LogHelper.Init().WriterLog("ProcessProgress: Maximum");
                    this.bkWorker.ReportProgress(this.tProgressBar1.Maximum);
                }
                // Waits GetWaitTime() milliseconds in 100 ms sleeps while pumping messages. The
                // unchecked int subtraction keeps the elapsed time right across a TickCount
                // wraparound.
                int tickCount = Environment.TickCount;
                while (Environment.TickCount - tickCount < this.GetWaitTime())
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }
            LogHelper.Init().WriterLog("ProcessProgress: CancellationPending");
            e.Cancel = true;
          return -1;
   }

        /// <summary>
        /// CancelAsync only raises CancellationPending. ProcessProgress sees it at the top of its
        /// next pass, which is up to one wait period later. When the worker is idle, this method
        /// does nothing.
        /// </summary>
        private void StopProgressBar()
    {
         LogHelper.Init().WriterLog("StopProgressBar,start");
            if (!this.bkWorker.IsBusy)
     return;
  this.bkWorker.CancelAsync();
      }

   /// <summary>
   /// Same flow as preview, but it also accepts the SS_ADF_SIMPLEX and SS_ADF_DUPLEX sources, needs
   /// an image folder (and Mail unless output goes to the folder), sets picMode and picDpi, and
   /// passes the one-PDF choice to ScanData.
   /// </summary>
   private void toolStripButton_scan_Click(object sender, EventArgs e)
        {
            short ssource = SM.SSource.SS_FLATBED;
     short DC = 0;
            short DPI = 0;
            short PS = 0;
   int FZ = 0;
 bool doSharp = false;
            short RD = 0;
   LogHelper.Init().WriterLog("toolStripButton_scan_Click,start");
       // Resolution index 5 is refused with a non-zero source index (HintMsg36) and with format
       // index 2 (HintMsg14).
       if (this.dSkinComboBox_smms.SelectedIndex != 0 && 5 == this.dSkinComboBox_fblv.SelectedIndex)
            {
      MessageBox.Show(Language.HintMsg36, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
         }
   else if (this.dSkinComboBox_gs.SelectedIndex == 2 && 5 == this.dSkinComboBox_fblv.SelectedIndex)
            {
   MessageBox.Show(Language.HintMsg14, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
  else
      {
    try
     {
           switch (this.dSkinComboBox_smms.SelectedIndex)
         {
          case 0:
             RD = 1;
           ssource = SM.SSource.SS_FLATBED;
   break;
       case 1:
              RD = -1;
        ssource = SM.SSource.SS_ADF_SIMPLEX;
 break;
     case 2:
    RD = -1;
                        ssource = SM.SSource.SS_ADF_DUPLEX;
              break;
 }
         // With the box checked, a non-SS_FLATBED source always appends and first clears
         // ImageHelper.tmpPdfFile. The first SS_FLATBED run after checking the box only clears the
         // first-time flag, leaving isInsertToOnePdf false. Later SS_FLATBED runs show HintMsg31
         // when tmpPdfFile exists, and append on Yes. Unchecking the box re-arms the first-time
         // flag.
         if (this.dSkinChk_onePdf.Checked)
               {
         if (SM.SSource.SS_FLATBED != ssource)
     {
             this.isInsertToOnePdf = true;
              ImageHelper.tmpPdfFile = string.Empty;
               }
       else if (this.isFirstTimeInsertToOnePdf)
         this.isFirstTimeInsertToOnePdf = false;
    else if (File.Exists(ImageHelper.tmpPdfFile) && MessageBox.Show(Language.HintMsg31, Language.Hint, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
              this.isInsertToOnePdf = true;
  }
            else
     this.isFirstTimeInsertToOnePdf = true;
    this.ClearPictureBox();
        this.MakeTempDir();
      }
  catch (Exception ex)
        {
         LogHelper.Init().WriterLog(ex.ToString());
     return;
  }
                try
     {
          this.isOutputFolder = this.formConfig.ImageDetail == "0";
    if (this.dSkinComboBox_smqy.SelectedIndex == 8)
     {
  float width = 0.0f;
          float height = 0.0f;
     if (!float.TryParse(this.dSkinTextBox_x.Text, out width) || !float.TryParse(this.dSkinTextBox_y.Text, out height))
      {
        MessageBox.Show(Language.HintMsg18, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
           return;
  }
                        if (width < 1.0 || width > 8.5 || (height < 1.0 || height > 11.7))
        {
        MessageBox.Show(Language.HintMsg19, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          return;
       }
  this.baseConfig.CX = width;
        this.baseConfig.CY = height;
    }
   // The image folder is required in both output modes, and it is copied to StaticData.ImageFolder
   // before the mail check.
   if (string.IsNullOrEmpty(this.formConfig.ImageFolder))
    {
      MessageBox.Show(Language.HintMsg20, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
             }
   StaticData.ImageFolder = this.formConfig.ImageFolder;
    if (!this.isOutputFolder && string.IsNullOrEmpty(this.formConfig.Mail))
       {
  MessageBox.Show(Language.HintMsg21, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return;
       }
    this.SetFalseBtn();
       // true also locks the one-PDF box for the whole run; SetTrueScanBtn unlocks it when the run
       // ends.
       this.SetFalseScanBtn(true);
   this.IsSP = true;
          this.isChange = false;
      this.ShowLoading();
      this.SetMaxZoom();
      this.isSM = true;
 this.toolStripLabel_imageInfo.Text = "";
  this.toolStripLabel_imageZoom.Text = "";
   this.toolStripLabel_workState.Text = Language.Scanning;
 if (!msgfilterM)
 {
LogHelper.Init().WriterLog("toolStripButton_scan_Click,msgfilter = true;");
      msgfilterM = true;
         this.isDataTransferEnd = false;
             }
              switch (this.dSkinComboBox_scms.SelectedIndex)
     {
     case 0:
       DC = SM.SC.SC_Color;
      this.picMode = 0;
      break;
        case 1:
          DC = SM.SC.SC_Gray;
  this.picMode = 1;
 break;
    case 2:
        DC = SM.SC.SC_Black;
  this.picMode = 2;
      break;
       default:
  DC = SM.SC.SC_Color;
   this.picMode = 0;
 break;
       }
   this.isChangeDPI = false;
    // picDpi ends up with the same constant that FZ gets for each index in the switch below.
    switch (this.dSkinComboBox_fblv.SelectedIndex)
           {
            case 0:
           this.isChangeDPI = true;
     this.zoom_Data = -2;
   DPI = SM.FBLV.FBLV_150;
           this.picDpi = SM.FBLV.FBLV_75;
      break;
          case 1:
    this.isChangeDPI = true;
this.zoom_Data = -3;
    DPI = SM.FBLV.FBLV_300;
  this.picDpi = SM.FBLV.FBLV_100;
      break;
      case 2:
    DPI = SM.FBLV.FBLV_150;
        this.picDpi = SM.FBLV.FBLV_150;
          break;
 case 3:
        DPI = SM.FBLV.FBLV_300;
       this.picDpi = SM.FBLV.FBLV_300;
        break;
    case 4:
     DPI = SM.FBLV.FBLV_600;
     this.picDpi = SM.FBLV.FBLV_600;
       break;
         case 5:
   this.isChangeDPI = true;
       this.zoom_Data = 2;
   DPI = SM.FBLV.FBLV_600;
      this.picDpi = SM.FBLV.FBLV_1200;
  break;
   default:
    DPI = SM.FBLV.FBLV_300;
      this.picDpi = SM.FBLV.FBLV_300;
              break;
    }
   this.isUserSetRange = false;
     switch (this.dSkinComboBox_smqy.SelectedIndex)
     {
     case 0:
       PS = SM.PageRange.PageRange_A4;
   break;
     case 1:
              PS = SM.PageRange.PageRange_A5;
         break;
  case 2:
     PS = SM.PageRange.PageRange_A6;
 break;
case 3:
  PS = SM.PageRange.PageRange_JISB5;
       break;
     case 4:
             PS = SM.PageRange.PageRange_JISB6;
   break;
   case 5:
              PS = SM.PageRange.PageRange_USLETTER;
        break;
     case 6:
               PS = SM.PageRange.PageRange_EXECUTIVE;
     break;
         case 7:
      // Index 7 gives PageRange_LEGAL only for the two non-SS_FLATBED sources. With SS_FLATBED it
      // is PageRange_NONE, and no custom size is set.
      PS = SM.SSource.SS_FLATBED != ssource ? SM.PageRange.PageRange_LEGAL : SM.PageRange.PageRange_NONE;
               break;
     case 8:
                this.isUserSetRange = true;
 PS = SM.PageRange.PageRange_NONE;
          this.szPix.Width = (int) ((double) this.baseConfig.CX * DPI + 0.5);
        this.szPix.Height = (int) ((double) this.baseConfig.CY * DPI + 0.5);
   break;
  default:
    PS = SM.PageRange.PageRange_A4;
  break;
  }
 switch (this.dSkinComboBox_fblv.SelectedIndex)
    {
    case 0:
 FZ = SM.FBLV.FBLV_75;
   break;
    case 1:
  FZ = SM.FBLV.FBLV_100;
    break;
    case 2:
   FZ = SM.FBLV.FBLV_150;
        break;
    case 3:
      FZ = SM.FBLV.FBLV_300;
        break;
                case 4:
    FZ = SM.FBLV.FBLV_600;
   break;
   case 5:
    FZ = SM.FBLV.FBLV_1200;
        break;
   default:
    FZ = SM.FBLV.FBLV_300;
  break;
  }
      switch (this.dSkinComboBox_qww.SelectedIndex)
    {
 case 0:
       doSharp = false;
   break;
  case 1:
 doSharp = true;
       break;
  }
                this.nScanPage = 0;
     this.bkWorker.RunWorkerAsync();
      LogHelper.Init().WriterLog(string.Format("startscan color:{0}, dpi:{1},size:{2}({3},{4}), rotate:{5}, format:{6}, dosharp:{7}", DC, FZ, PS, this.szPix.Width, this.szPix.Height, this.dSkinComboBox_xz.SelectedIndex, this.dSkinComboBox_gs.SelectedIndex, this.dSkinComboBox_qww.SelectedIndex));
                    LogHelper.Init().WriterLog(string.Format("adv GAMMA:{0}, FZ:{1}, DBD:{2}, LD:{3}, ColorChange:{4}, SD:{5}", this.advConfig.GAMMA, this.advConfig.FZ, this.advConfig.DBD, this.advConfig.LD, this.advConfig.ColorChange, this.advConfig.SD));
           // Unlike preview, this passes the one-PDF check box and isInsertToOnePdf, and !isSM is
           // false.
           ScanData scanData = new ScanData(ssource, DC == SM.SC.SC_Black ? SM.SC.SC_Gray : DC, DPI, PS, 0, RD, this.isUserSetRange, this.szPix, this.isChangeDPI, this.zoom_Data, this.dSkinComboBox_xz.SelectedIndex, FZ, this.dSkinComboBox_gs.SelectedIndex, this.dSkinComboBox_scms.SelectedIndex, !this.isSM, doSharp, this.dSkinChk_onePdf.Checked, this.isInsertToOnePdf);
              scanData.SetConfig(this.advConfig.GAMMA, this.advConfig.FZ, this.advConfig.DBD, this.advConfig.LD, this.advConfig.ColorChange, this.advConfig.SD);
        if (this.dSkinComboBox_scms.SelectedIndex != 0)
              scanData.DoSharp = false;
   this.scan = new ScanCommon(this.Handle);
  LogHelper.Init().WriterLog("ScanCommon,ok");
    this.scan.PassDataBetweenForm += new ScanCommon.PassDataBetweenFormHandler(this.scan_PassDataBetweenForm);
 LogHelper.Init().WriterLog("PassDataBetweenForm,ok");
    this.scan.AddMessageFilter();
     this.iTimeOutCount = 0;
    this.bCancelled = false;
      this.bImageProcess = false;
               new Task(myState => {
  LogHelper.Init().WriterLog("StartScan,start");
        this.scan.StartScan((ScanData) myState);
         }, scanData).Start();
    }
     catch (Exception ex)
            {
                    // Undoes a failed start, and also re-enables the one-PDF box that this handler
                    // locked.
                    this.EndingScan();
        this.StopProgressBar();
    this.dSkinPanel6.Visible = false;
     this.SetTrueBtn(true);
     this.SetTrueScanBtn();
 this.toolStripLabel_workState.Text = "";
         LogHelper.Init().WriterLog(ex.ToString());
    }
       LogHelper.Init().WriterLog("toolStripButton_scan_Click,end");
            }
        }

        private void scan_PassDataBetweenForm(object sender, PassDataEventArgs e)
        {
            // Calls from the scan thread are posted back to the UI thread; the second pass runs
            // the switch below.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ScanCommon.PassDataBetweenFormHandler(this.scan_PassDataBetweenForm), sender, e);
                return;
            }
            switch (e.Message)
            {
                case "process":
                    // Holds off the ProgressChanged timeout until the next "image" message clears
                    // it.
                    this.bImageProcess = true;
                    return;
                // Takes ownership of e.Image after disposing the previous source, refits it, and
                // moves the bar toward 90. Example: from 40 the bar lands between 65 and 89.
                case "image":
                    this.bImageProcess = false;
                    this.nScanPage++;
                    this.ImageSourceDispose();
                    this.image_Source = e.Image;
                    this.pictureBox1.Image = e.Image;
                    this.SetMaxZoom();
                    this.toolStripLabel_imageInfo.Text = e.Image.Width + " x " + e.Image.Height;
                    this.toolStripLabel_imageZoom.Text = (int)(this.imageZoom * 100) + "%";
                    this.tProgressBar1.Value = this.GetProgressRandomValue(90);
                    return;
                case "xferend":
                    // From now on ProcessProgress reports values of 60 and above.
                    this.isDataTransferEnd = true;
                    return;
            }
            // Any other message ends the run. "end" means success and "timeout" comes from
            // ProgressChanged; any other text is shown as the error message itself.
            this.EndingScan();
            this.StopProgressBar();
            this.dSkinPanel6.Visible = false;
            this.SetTrueBtn(true);
            this.SetTrueScanBtn();
            if (e.Message == "end")
            {
                this.toolStripLabel_workState.Text = string.Format(Language.Done, this.nScanPage);
                // Mail is sent only in mail mode, and only when ImageHelper recorded at least one
                // saved file.
                if (!this.isOutputFolder && ImageHelper.savedFiles.Count > 0)
                    this.SendMail();
                return;
            }
            string text = e.Message == "timeout" ? Language.TimeOut : e.Message;
            this.toolStripLabel_workState.Text = text;
            MessageBox.Show(text, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// The SmtpClient is created without a host, so its server settings come from the
        /// application's mail configuration. Disposing the message also disposes the attachments. A
        /// failure is logged and shown, and is not rethrown.
        /// </summary>
        private void SendMail()
        {
            try
            {
                using (MailMessage mail = new MailMessage())
                using (SmtpClient smtp = new SmtpClient())
                {
                    mail.To.Add(this.formConfig.Mail);
                    mail.Subject = "Scan";
                    mail.Body = string.Format(Language.Done, this.nScanPage);
                    foreach (string file in ImageHelper.savedFiles)
                        mail.Attachments.Add(new Attachment(file));
                    smtp.Send(mail);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Init().WriterLog(ex.ToString());
                MessageBox.Show(Language.MailFailed + ex.Message, Language.Hint, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Skips EndScan when no ScanCommon was ever created. Clearing msgfilterM lets the next run
        /// reset isDataTransferEnd. isInsertToOnePdf goes back to false, so each scan decides about
        /// appending again.
        /// </summary>
        private void EndingScan()
        {
            if (this.scan != null)
                this.scan.EndScan();
            msgfilterM = false;
            this.isInsertToOnePdf = false;
        }

        /// <summary>Fits the picture into the panel, centred, as the rotate handlers do.</summary>
        private void SetMaxZoom()
        {
            // With no image, imageZoom and the box keep their old values.
            if (this.image_Source == null)
                return;
            Size panel = this.dSkinPanel_Center_right.Size;
            // Uses the rotate handlers' test, cross-multiplied to avoid a division. Example: panel
            // 800 x 600 and image 2000 x 1000 give 600 x 2000 > 800 x 1000, so zoom = 780 / 2000 =
            // 0.39.
            this.imageZoom = panel.Height * this.image_Source.Width > panel.Width * this.image_Source.Height ? (double)(panel.Width - 20) / this.image_Source.Width : (double)panel.Height / this.image_Source.Height;
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.Size = new Size(Convert.ToInt32(this.image_Source.Width * this.imageZoom), Convert.ToInt32(this.image_Source.Height * this.imageZoom));
            this.pictureBox1.Margin = new Padding((panel.Width - this.pictureBox1.Width) / 2, 0, 0, 0);
        }

        private void ImageSourceDispose()
        {
            if (this.image_Source != null)
                this.image_Source.Dispose();
            this.image_Source = null;
        }

        private void ClearPictureBox()
        {
            // Disposes the source first, then detaches the picture box from it.
            this.ImageSourceDispose();
            this.pictureBox1.Image = null;
        }

        /// <summary>This window has no selection tool yet, so there is no selection to clear.</summary>
        private void ClearRange()
        {
        }

        private void MakeTempDir()
        {
            // Directory.CreateDirectory also creates missing parent folders, and it does nothing
            // when the folder already exists.
            Directory.CreateDirectory(StaticData.TempFolder);
        }

        private void ShowLoading()
        {
            // Starting from zero lets the random steps and the 60 cap apply from the bottom of the
            // bar.
            this.tProgressBar1.Value = 0;
            this.dSkinPanel6.Visible = true;
        }

        private void SetFalseBtn()
        {
            this.toolStripButton_preview.Enabled = false;
            this.toolStripButton_l90.Enabled = false;
            this.toolStripButton_r90.Enabled = false;
        }

        /// <summary>
        /// Preview passes false, so the one-PDF box stays usable during a preview.
        /// </summary>
        private void SetFalseScanBtn(bool isScan)
        {
            this.toolStripButton_scan.Enabled = false;
            if (isScan)
                this.dSkinChk_onePdf.Enabled = false;
        }

        /// <summary>
        /// Every shown caller passes true, so the rotate buttons come back with the others.
        /// </summary>
        private void SetTrueBtn(bool withRotate)
        {
            this.toolStripButton_preview.Enabled = true;
            this.toolStripButton_scan.Enabled = true;
            this.toolStripButton_l90.Enabled = withRotate;
            this.toolStripButton_r90.Enabled = withRotate;
        }

        private void SetTrueScanBtn()
        {
            this.dSkinChk_onePdf.Enabled = true;
        }
    }
}
