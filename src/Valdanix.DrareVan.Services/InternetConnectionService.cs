using System;
using System.Net;
using System.Runtime.InteropServices;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Themes;

namespace Valdanix.DrareVan.Services
{
    /// <summary>
    /// This class handles internet connection verification
    /// </summary>
    public class InternetConnectionService
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int connDescription, int ReservedValue);

        /// <summary>
        /// Internet connectivity state checked flag
        /// </summary>
        public static bool WasChecked { get; set; }

        /// <summary>
        /// Internet connectivity state for the current session
        /// </summary>
        private static bool ConnectionAvailable { get; set; }

        /// <summary>
        /// Performs actual connection status check and returns a boolean value of check result.
        /// </summary>
        /// <returns>
        /// Returns a boolean value of check result.
        /// </returns>
        private static bool IsConnectionAvailable()
        {
            int desc;
            try
            {
                return InternetGetConnectedState(out desc, 0);
            }
            catch (DllNotFoundException)
            {
                // no wininet (not Windows): the store address probe below decides
                return true;
            }
        }


        /// <summary>
        /// Checks if internet connection is available and caches the result for the current session
        /// </summary>
        /// <returns>
        /// Returns a boolean value of check result.
        /// </returns>
        public static bool ServerConnectionAvailable()
        {

            if (WasChecked)
            { 
                return ConnectionAvailable;
            
            }
                 
    
            ConnectionAvailable = false;

            WasChecked = true;

            try
            {

                LoggerInternal.WriteLine($"InfoId:67fbf84a-b8f8-46a5-b4c5-2ea53d11b903\nCheck for internet connection state");

                if (IsConnectionAvailable())
                {
                    try
                    {

                        LoggerInternal.WriteLine($"InfoId:4cd83881-d965-455d-a431-a21aee2596c0\nCheck for internet connection state by store url");
                        using (var client = new WebClient())
                        {
                            client.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                            client.Headers.Add("DockVersion", DockConstant.DockVersion);
                            try
                            {
                                client.Proxy = null;
                                var url = AppStoreSourceConstants.GetAppStoreSourceUrl();
                                using (client.OpenRead(url))
                                {
                                    LoggerInternal.WriteLine($"InfoId:043a3ce3-c706-4695-b61a-71eae347001c\nCheck for internet connection state by store url - available");
                                    ConnectionAvailable = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine("ErrId:591f23b56b20440a871a152d0a2a2368\nUnexpected error occurred\nCheck for internet connection state by store url - failed." , ex);
                                ConnectionAvailable = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine("ErrId:89d3d1e8ba6c4f13938d72482337ebbc\nUnexpected error occurred\nCheck for internet connection state by store url failed", ex);
                        ConnectionAvailable = false;
                    }

                }
                else
                {
                    LoggerInternal.WriteLine($"Check for internet connection state - connection unavailable");
                }

            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:390df827be0a478f9fad7a60177d4bdb\nUnexpected error occurred\nServer connection availability check error", ex);
                ConnectionAvailable = false;
            }

            return ConnectionAvailable;
        }


    }
}
