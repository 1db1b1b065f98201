using Valdanix.DockUtilities;
using Valdanix.DrareVan.Services.Logger;
using System;
using System.IO;

namespace Valdanix.DrareVan.Services
{
    public static class LogFileWriter
    {
       private static string filePath = InputOutputUtils.GetTemporaryPath() + @"DockLog.xml";
       
        public static void Log(string message)
        {           
            try
            {
                Directory.CreateDirectory(InputOutputUtils.GetTemporaryPath());               
                
                
                if (!File.Exists(filePath))
                {
                    using (StreamWriter sw = File.CreateText(filePath))
                    {
                        sw.WriteLine(message);
                        sw.Close();
                    }
                }
                else
                {
                    using (StreamWriter sw = File.AppendText(filePath))
                    {
                        sw.WriteLine(message);
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:3fe84a63-d995-4b9c-b961-e6fdf75b3df6\nUnexpected error occurred", ex);
            }

        }

    }
}
