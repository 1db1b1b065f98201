// Stand-in for WiX DTF's Microsoft.Deployment.WindowsInstaller.Session (the Windows Installer session a
// custom action is handed). Only what the Dock's code calls: Log, which here writes the line to the trace
// listeners in place of the installer's log.
using System.Diagnostics;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session
    {
        public void Log(string msg)
        {
            Trace.WriteLine(msg, "MSI");
        }
    }
}
