using Melvenor.ScanApp;
using Melvenor.ScanApp.Ex.Global;
using Melvenor.ScanApp.Modle;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds a new Main over three fake sheets. A timer closes every message box and records
/// its text.
/// </summary>
public class MainTests : IDisposable
{
    private readonly string pages = Path.Combine(Path.GetTempPath(), "scanapp-test-pages");
    private readonly string images = Path.Combine(Path.GetTempPath(), "scanapp-test-images");
    private readonly Main main = new Main();
    private readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 100 };
    private DialogResult answer = DialogResult.OK;
    private readonly List<string> boxes = new List<string>();

    public MainTests()
    {
        // Both folders are emptied so that Saved sees only this test's files.
        foreach (string folder in new[] { this.pages, this.images })
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
        }
        for (int i = 1; i <= 3; i++)
            using (Bitmap paper = new Bitmap(85, 117))
            using (Graphics g = Graphics.FromImage(paper))
            {
                g.Clear(Color.White);
                // The red corner lets the rotate test find where the top-left corner went.
                g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                paper.Save(Path.Combine(this.pages, i + ".png"), ImageFormat.Png);
            }
        // Pages come from this folder, and pointing it at an empty folder gives NoPaper.
        Environment.SetEnvironmentVariable("SCANNER_PAGES", this.pages);
        this.Get<FormConfig>("formConfig").ImageFolder = this.images;
        // Message boxes are modal. The timer still fires inside their loop, records the text and
        // answers with the test's chosen result.
        this.boxCloser.Tick += (sender, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != this.main).ToList())
            {
                // This reads the box's private msgbox_text field, and throws if the field is
                // renamed.
                this.boxes.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.DialogResult = this.answer;
            }
        };
        this.boxCloser.Start();
        this.main.Show();
    }

    public void Dispose()
    {
        this.boxCloser.Dispose();
        this.main.Dispose();
    }

    /// <summary>
    /// Controls are read by their private field names, so a renamed control fails here at run time,
    /// not at compile time.
    /// </summary>
    private T Get<T>(string field)
    {
        return (T)typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.main);
    }

    private void Select(string comboBox, int index)
    {
        this.Get<ComboBox>(comboBox).SelectedIndex = index;
    }

    /// <summary>
    /// This pumps messages so the worker's events and the box timer run on this thread. It fails
    /// after 30 s.
    /// </summary>
    private void Pump(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 30000)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(done(), "timed out");
    }

    /// <summary>Clicks a button and waits until the run is over; returns the status text.</summary>
    private string Run(string button)
    {
        this.Get<ToolStripButton>(button).PerformClick();
        return this.WaitForTheEnd();
    }

    private string WaitForTheEnd()
    {
        // A refused run never starts the worker, so this returns at once with the button still
        // enabled.
        this.Pump(() => this.Get<ToolStripButton>("toolStripButton_scan").Enabled && !this.Get<BackgroundWorker>("bkWorker").IsBusy);
        return this.Get<ToolStripLabel>("toolStripLabel_workState").Text;
    }

    private Bitmap Shown
    {
        get { return (Bitmap)this.Get<PictureBox>("pictureBox1").Image; }
    }

    private string[] Saved(string pattern)
    {
        return Directory.GetFiles(this.images, pattern);
    }

    [Fact]
    public void PreviewShowsOnePageOfA4AndSavesNothing()
    {
        Assert.Equal(string.Format(Language.Done, 1), this.Run("toolStripButton_preview"));
        // A4 at 300 dpi: 8.27 x 300 = 2481 and 11.69 x 300 = 3507.
        Assert.Equal(new Size(2481, 3507), this.Shown.Size);
        Assert.Empty(Directory.GetFiles(this.images));
    }

    [Fact]
    public void FeederScansEverySideInDuplexAndTheFrontsInSimplex()
    {
        // Index 0 is 75 dpi, and index 5 is 1200 dpi.
        this.Select("dSkinComboBox_fblv", 0);
        // Index 2 is duplex: three sides give three pages, while simplex gives only the fronts,
        // two.
        this.Select("dSkinComboBox_smms", 2);
        // This format index matches Format: 0 jpg, 2 pdf, 3 png.
        this.Select("dSkinComboBox_gs", 2);
        Assert.Equal(string.Format(Language.Done, 3), this.Run("toolStripButton_scan"));
        Assert.All(this.Saved("*.pdf"), pdf =>
        {
            PdfSharp.Pdf.PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
            Assert.Equal(1, document.PageCount);
            // A4 is 8.27 in wide, which is 620 px at 75 dpi.
            Assert.Equal(8.27, document.Pages[0].Width.Inch, 1);
        });
        Assert.Equal(3, this.Saved("*.pdf").Length);
        this.Select("dSkinComboBox_smms", 1);
        this.Select("dSkinComboBox_gs", 0);
        Assert.Equal(string.Format(Language.Done, 2), this.Run("toolStripButton_scan"));
        Assert.Equal(2, this.Saved("*.jpg").Length);
    }

    [Fact]
    public void NoPaperEndsTheRunWithTheButtonsEnabled()
    {
        Environment.SetEnvironmentVariable("SCANNER_PAGES", this.images);
        Assert.Equal(Language.NoPaper, this.Run("toolStripButton_scan"));
        Assert.Equal(new[] { Language.NoPaper }, this.boxes);
        Assert.True(this.Get<ToolStripButton>("toolStripButton_preview").Enabled);
    }

    [Fact]
    public void MoreThanFiftyTicksAtOrBelowSeventyEndTheRunAsATimeout()
    {
        // 51 ticks at 71 raise nothing, and one more at 70 then ends the run as a timeout.
        for (int i = 0; i <= 50; i++)
            this.main.ProgressChanged(this, new ProgressChangedEventArgs(71, null));
        Assert.Empty(this.boxes);
        this.main.ProgressChanged(this, new ProgressChangedEventArgs(70, null));
        Assert.Equal(new[] { Language.TimeOut }, this.boxes);
        Assert.Equal(Language.TimeOut, this.Get<ToolStripLabel>("toolStripLabel_workState").Text);
    }

    [Fact]
    public void RotateButtonsTurnTheShownPage()
    {
        this.Select("dSkinComboBox_fblv", 0);
        this.Run("toolStripButton_preview");
        this.Get<ToolStripButton>("toolStripButton_r90").PerformClick();
        // Turning right moves the red corner to the top right, and two left turns then put it at
        // the bottom left.
        Assert.Equal(Color.Red.ToArgb(), this.Shown.GetPixel(this.Shown.Width - 5, 5).ToArgb());
        this.Get<ToolStripButton>("toolStripButton_l90").PerformClick();
        this.Get<ToolStripButton>("toolStripButton_l90").PerformClick();
        Assert.Equal(Color.Red.ToArgb(), this.Shown.GetPixel(5, this.Shown.Height - 5).ToArgb());
    }

    [Fact]
    public void SharpenChangesTheEdgesOfTheShownPage()
    {
        // At 150 dpi the page is 1240 px wide, so the red edge sits near 20/85 x 1240, about 292.
        Func<int[]> edge = () => Enumerable.Range(280, 30).Select(x => this.Shown.GetPixel(x, 10).ToArgb()).ToArray();
        this.Select("dSkinComboBox_fblv", 2);
        this.Run("toolStripButton_preview");
        int[] plain = edge();
        this.Select("dSkinComboBox_qww", 1);
        this.Run("toolStripButton_preview");
        Assert.NotEqual(plain, edge());
    }

    [Fact]
    public void ScanAt75DpiSavesAJpgOfHalfThe150DpiPage()
    {
        this.Select("dSkinComboBox_fblv", 0);
        this.Run("toolStripButton_scan");
        using (Image saved = Image.FromFile(this.Saved("*.jpg").Single()))
        {
            // 1240x1753 is A4 at 150 dpi, and 75 dpi halves it.
            Assert.Equal(new Size(1240 / 2, 1753 / 2), saved.Size);
            // This checks the dpi that Jpeg writes into the JFIF header.
            Assert.Equal(75, saved.HorizontalResolution);
        }
    }

    [Fact]
    public void BlackAndWhiteScanSavesOnlyBlackAndWhitePixels()
    {
        this.Select("dSkinComboBox_fblv", 0);
        this.Select("dSkinComboBox_scms", 2);
        // PNG avoids JPEG artifacts adding grey pixels.
        this.Select("dSkinComboBox_gs", 3);
        this.Run("toolStripButton_scan");
        using (Bitmap saved = new Bitmap(this.Saved("*.png").Single()))
        {
            // This samples every fourth pixel in each direction.
            var values = Enumerable.Range(0, saved.Width / 4).SelectMany(x => Enumerable.Range(0, saved.Height / 4).Select(y => saved.GetPixel(x * 4, y * 4).ToArgb()));
            Assert.Equal(new[] { Color.Black.ToArgb(), Color.White.ToArgb() }, values.Distinct().OrderBy(v => v));
        }
    }

    [Fact]
    public void ASecondOnePdfRunAnsweredYesAppendsToTheSamePdf()
    {
        this.Select("dSkinComboBox_fblv", 0);
        this.Get<CheckBox>("dSkinChk_onePdf").Checked = true;
        this.Run("toolStripButton_scan");
        // The second run asks HintMsg31, and Yes makes it append.
        this.answer = DialogResult.Yes;
        this.Run("toolStripButton_scan");
        Assert.Equal(new[] { Language.HintMsg31 }, this.boxes);
        // EndRun copies over the same name, so there is one file holding both pages.
        Assert.Equal(2, PdfReader.Open(this.Saved("*.pdf").Single(), PdfDocumentOpenMode.Import).PageCount);
    }

    [Fact]
    public void MailModeSendsTheSavedFilesToTheAddress()
    {
        // A minimal SMTP server answers 250 to each command and 354 to DATA, and records every
        // line.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 2525);
        listener.Start();
        Task<string> received = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                string all = "", line;
                bool data = false;
                writer.WriteLine("220 test");
                while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                {
                    all += line + "\n";
                    // Message lines are recorded without a reply until the lone "." ends DATA.
                    if (data && line != ".")
                        continue;
                    data = line.StartsWith("DATA");
                    writer.WriteLine(data ? "354 go" : "250 ok");
                }
                writer.WriteLine("221 bye");
                return all;
            }
        });
        // An ImageDetail of "1" makes the run mail its saved files.
        this.Get<FormConfig>("formConfig").ImageDetail = "1";
        this.Get<FormConfig>("formConfig").Mail = "someone@localhost";
        this.Select("dSkinComboBox_fblv", 0);
        this.Run("toolStripButton_scan");
        listener.Stop();
        // This waits up to 10 s for the client to send QUIT.
        Assert.True(received.Wait(10000));
        Assert.Contains("RCPT TO:<someone@localhost>", received.Result);
        Assert.Contains(Path.GetFileName(this.Saved("*.jpg").Single()), received.Result);
        Assert.Empty(this.boxes);
    }

    [Fact]
    public void CustomSizeIsCheckedThenScannedAtItsPixelSize()
    {
        // Index 8 is the custom size.
        this.Select("dSkinComboBox_smqy", 8);
        this.Get<TextBox>("dSkinTextBox_x").Text = "two";
        this.Get<TextBox>("dSkinTextBox_y").Text = "3";
        this.Run("toolStripButton_preview");
        this.Get<TextBox>("dSkinTextBox_x").Text = "9";
        this.Run("toolStripButton_preview");
        this.Get<TextBox>("dSkinTextBox_x").Text = "2";
        this.Run("toolStripButton_preview");
        // "two" fails the number check and 9 in is over the 8.5 in width, while 2 x 3 passes.
        Assert.Equal(new[] { Language.HintMsg18, Language.HintMsg19 }, this.boxes);
        // 2 x 3 in at 300 dpi is 600 x 900.
        Assert.Equal(new Size(600, 900), this.Shown.Size);
    }

    [Fact]
    public void RefusedSettingsShowTheirMessageAndStartNoRun()
    {
        // Each step is refused in turn: preview on the feeder, 1200 dpi on the feeder, PDF at 1200
        // dpi, then mail mode with no address.
        this.Select("dSkinComboBox_smms", 1);
        this.Run("toolStripButton_preview");
        this.Select("dSkinComboBox_fblv", 5);
        this.Run("toolStripButton_scan");
        this.Select("dSkinComboBox_smms", 0);
        this.Select("dSkinComboBox_gs", 2);
        this.Run("toolStripButton_scan");
        this.Select("dSkinComboBox_fblv", 0);
        this.Get<FormConfig>("formConfig").ImageDetail = "1";
        this.Run("toolStripButton_scan");
        // With both Mail and ImageFolder empty, only the folder message appears.
        this.Get<FormConfig>("formConfig").ImageFolder = "";
        this.Run("toolStripButton_scan");
        Assert.Equal(new[] { Language.HintMsg16, Language.HintMsg36, Language.HintMsg14, Language.HintMsg21, Language.HintMsg20 }, this.boxes);
        Assert.Null(this.Shown);
        Assert.Empty(Directory.GetFiles(this.images));
    }
}
