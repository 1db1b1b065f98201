using System;
using System.Diagnostics;
using Valdanix.DrareVan.Services.Logger;

namespace Valdanix.DockUtilities
{
    public static class HttpLinkLauncher
    {
        /// <summary>
        /// Opens a web or mailto link with the program the system has for it.
        /// </summary>
        public static void OpenLink(string link)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(link))
                    Process.Start(new ProcessStartInfo { FileName = link, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:2b7e9d14-5c3a-4f08-8d61-0e9a4c7b5f26" + "\nUnexpected error occurred\nCan not open link " + link, ex);
            }
        }
    }
}
