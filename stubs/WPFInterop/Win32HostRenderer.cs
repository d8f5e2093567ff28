// Stand-in for the WPFInterop library, which can't be had here: Win32HostRenderer hosts a
// Windows Forms control in WPF through WindowsFormsHost.
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace WPFInterop.Interop
{
    public class Win32HostRenderer : WindowsFormsHost
    {
        /// <summary>
        /// The hosted Windows Forms control.
        /// </summary>
        public Control ContentControl
        {
            get { return Child; }
            set { Child = value; }
        }
    }
}
