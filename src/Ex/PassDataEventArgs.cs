using System;
using System.Drawing;

namespace Melvenor.ScanApp.Ex
{
    /// <summary>
    /// What ScanCommon tells the form: "process" (a page is being processed), "image" (a page, in
    /// Image), "xferend" (the last page has been transferred), "end" (the run is over), "timeout";
    /// any other message is the text of a failure.
    /// </summary>
    public class PassDataEventArgs : EventArgs
    {
        public string Message;
        public Bitmap Image;

        public PassDataEventArgs(string message, Bitmap image = null)
        {
            this.Message = message;
            this.Image = image;
        }
    }
}
