using DSkin.Controls;
using DSkin.Forms;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace Melvenor.ScanApp
{
    partial class Main: DSkinForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public void UpdateAppConfig(string key, string newValue)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            if (config.AppSettings.Settings[key].Value != newValue)//与原来不一样才操作
            {
                config.AppSettings.Settings[key].Value = newValue;//写你要修改的值
                config.Save();//保存修改后的配置
                //如果要修改的话则重启
                Application.Restart();
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.toolStripButton_preview = new ToolStripButton();
            this.toolStripButton_scan = new ToolStripButton();
            this.toolStripButton_l90 = new ToolStripButton();
            this.toolStripButton_r90 = new ToolStripButton();
            this.toolStripLabel_workState = new ToolStripLabel();
            this.toolStripLabel_imageInfo = new ToolStripLabel();
            this.toolStripLabel_imageZoom = new ToolStripLabel();
            this.flowLayoutPanel_settings = new FlowLayoutPanel();
            this.dSkinComboBox_smms = new DSkinComboBox();
            this.dSkinComboBox_smqy = new DSkinComboBox();
            this.dSkinComboBox_scms = new DSkinComboBox();
            this.dSkinComboBox_fblv = new DSkinComboBox();
            this.dSkinComboBox_qww = new DSkinComboBox();
            this.dSkinComboBox_xz = new DSkinComboBox();
            this.dSkinComboBox_gs = new DSkinComboBox();
            this.label_custom = new Label();
            this.dSkinTextBox_x = new DSkinTextBox();
            this.dSkinTextBox_y = new DSkinTextBox();
            this.dSkinChk_onePdf = new DSkinCheckBox();
            this.dSkinPanel_Center_right = new DSkinPanel();
            this.flowLayoutPanel_picture = new FlowLayoutPanel();
            this.pictureBox1 = new PictureBox();
            this.dSkinPanel6 = new DSkinPanel();
            this.tProgressBar1 = new ProgressBar();
            this.bkWorker = new BackgroundWorker();
            //
            // toolStrip1
            //
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripButton_preview, this.toolStripButton_scan, this.toolStripButton_l90, this.toolStripButton_r90, this.toolStripLabel_workState, this.toolStripLabel_imageInfo, this.toolStripLabel_imageZoom });
            this.toolStripButton_preview.Text = "Preview";
            this.toolStripButton_preview.Click += new System.EventHandler(this.toolStripButton_preview_Click);
            this.toolStripButton_scan.Text = "Scan";
            this.toolStripButton_scan.Click += new System.EventHandler(this.toolStripButton_scan_Click);
            this.toolStripButton_l90.Text = "Rotate left";
            this.toolStripButton_l90.Click += new System.EventHandler(this.toolStripButton_l90_Click);
            this.toolStripButton_r90.Text = "Rotate right";
            this.toolStripButton_r90.Click += new System.EventHandler(this.toolStripButton_r90_Click);
            //
            // flowLayoutPanel_settings
            //
            this.flowLayoutPanel_settings.Controls.AddRange(new Control[] { this.dSkinComboBox_smms, this.dSkinComboBox_smqy, this.dSkinComboBox_scms, this.dSkinComboBox_fblv, this.dSkinComboBox_qww, this.dSkinComboBox_xz, this.dSkinComboBox_gs, this.label_custom, this.dSkinTextBox_x, this.dSkinTextBox_y, this.dSkinChk_onePdf });
            this.flowLayoutPanel_settings.Dock = DockStyle.Left;
            this.flowLayoutPanel_settings.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel_settings.Width = 180;
            this.dSkinComboBox_smms.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_smms.Items.AddRange(new object[] { "Flatbed", "Feeder (simplex)", "Feeder (duplex)" });
            this.dSkinComboBox_smqy.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_smqy.Items.AddRange(new object[] { "A4", "A5", "A6", "JIS B5", "JIS B6", "Letter", "Executive", "Legal", "Custom size" });
            this.dSkinComboBox_scms.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_scms.Items.AddRange(new object[] { "Colour", "Grey", "Black and white" });
            this.dSkinComboBox_fblv.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_fblv.Items.AddRange(new object[] { "75 dpi", "100 dpi", "150 dpi", "300 dpi", "600 dpi", "1200 dpi" });
            this.dSkinComboBox_qww.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_qww.Items.AddRange(new object[] { "No sharpening", "Sharpen" });
            this.dSkinComboBox_xz.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_xz.Items.AddRange(new object[] { "No rotation", "Rotate 90°", "Rotate 180°", "Rotate 270°" });
            this.dSkinComboBox_gs.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dSkinComboBox_gs.Items.AddRange(new object[] { "JPG", "BMP", "PDF", "PNG", "TIF" });
            this.label_custom.AutoSize = true;
            this.label_custom.Text = "Custom width, height (inches)";
            this.dSkinChk_onePdf.AutoSize = true;
            this.dSkinChk_onePdf.Text = "All pages into one PDF";
            //
            // dSkinPanel_Center_right
            //
            this.dSkinPanel_Center_right.Controls.Add(this.flowLayoutPanel_picture);
            this.dSkinPanel_Center_right.Dock = DockStyle.Fill;
            this.flowLayoutPanel_picture.AutoScroll = true;
            this.flowLayoutPanel_picture.Controls.Add(this.pictureBox1);
            this.flowLayoutPanel_picture.Dock = DockStyle.Fill;
            //
            // dSkinPanel6
            //
            this.dSkinPanel6.Controls.Add(this.tProgressBar1);
            this.dSkinPanel6.Dock = DockStyle.Bottom;
            this.dSkinPanel6.Height = 24;
            this.dSkinPanel6.Visible = false;
            this.tProgressBar1.Dock = DockStyle.Fill;
            //
            // bkWorker
            //
            this.bkWorker.WorkerReportsProgress = true;
            this.bkWorker.WorkerSupportsCancellation = true;
            this.bkWorker.DoWork += new DoWorkEventHandler(this.DoWork);
            this.bkWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged);
            this.bkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CompleteWork);
            //
            // Main
            //
            this.ClientSize = new System.Drawing.Size(900, 650);
            this.Controls.Add(this.dSkinPanel_Center_right);
            this.Controls.Add(this.flowLayoutPanel_settings);
            this.Controls.Add(this.dSkinPanel6);
            this.Controls.Add(this.toolStrip1);
            this.Text = "ScanApp";
        }

        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton_preview;
        private ToolStripButton toolStripButton_scan;
        private ToolStripButton toolStripButton_l90;
        private ToolStripButton toolStripButton_r90;
        private ToolStripLabel toolStripLabel_workState;
        private ToolStripLabel toolStripLabel_imageInfo;
        private ToolStripLabel toolStripLabel_imageZoom;
        private FlowLayoutPanel flowLayoutPanel_settings;
        private DSkinComboBox dSkinComboBox_smms;
        private DSkinComboBox dSkinComboBox_smqy;
        private DSkinComboBox dSkinComboBox_scms;
        private DSkinComboBox dSkinComboBox_fblv;
        private DSkinComboBox dSkinComboBox_qww;
        private DSkinComboBox dSkinComboBox_xz;
        private DSkinComboBox dSkinComboBox_gs;
        private Label label_custom;
        private DSkinTextBox dSkinTextBox_x;
        private DSkinTextBox dSkinTextBox_y;
        private DSkinCheckBox dSkinChk_onePdf;
        private DSkinPanel dSkinPanel_Center_right;
        private FlowLayoutPanel flowLayoutPanel_picture;
        private PictureBox pictureBox1;
        private DSkinPanel dSkinPanel6;
        private ProgressBar tProgressBar1;
        private BackgroundWorker bkWorker;
    }
}
