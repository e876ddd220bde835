// Stand-in for the USB driver library: the part that reads the window messages (Windows target only).
using System;

namespace USBClassLibrary
{
    public partial class USBClass
    {
        /// <summary>Looks for device arrival and removal in a window message; none comes here.</summary>
        public void ProcessWindowsMessage(ref System.Windows.Forms.Message m)
        {
        }
    }
}
