// Stand-in for closing Windows' "you need to format the disk" dialog. No such dialog opens on this
// machine, so it always reports that there is none to close.
using System;

namespace SwDownload
{
    public class WindowDialogHandler
    {
        public void StopWindowsFormatMessage()
        {
            throw new Exception("Failed to find the System Window");
        }
    }
}
