using System;

namespace Valdanix.DockLicensing
{
    public class DockLicensingException : Exception
    {
        public DockLicensingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
