namespace Melvenor.ScanApp.Modle
{
    /// <summary>
    /// An empty ImageFolder, or an empty Mail in mail mode, refuses the run with a message.
    /// </summary>
    public class FormConfig
    {
        public string ImageDetail, ImageFolder, Mail;
    }

    public class BaseConfig
    {
        public float CX, CY;
    }

    public class AdvConfig
    {
        public float GAMMA;
        public int FZ, DBD, LD, ColorChange, SD;
    }
}
