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
            Configuration config = ConfigurationManager.OpenExeConfiguration(Path.GetFileName(Application.ExecutablePath));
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
    }
}
