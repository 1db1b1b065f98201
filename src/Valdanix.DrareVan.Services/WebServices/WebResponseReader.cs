using Valdanix.DrareVan.Mui;

namespace Valdanix.DrareVan.Services.WebServices
{
    public class WebResponseReader
    {
        /// <summary>
        /// The message to show for a failed request: the server's own message, or, when it sent none, why the server could not be reached.
        /// </summary>
        public string ReadResponseMessage(string responseMessage)
        {
            if (!string.IsNullOrWhiteSpace(responseMessage))
                return responseMessage;

            InternetConnectionService.WasChecked = false;
            if (!InternetConnectionService.ServerConnectionAvailable())
                return MuiHelper.TranslateText("messageUnexpectedConnectionErrorNoInternet", "Unexpected connection error.\nNo internet connection.");

            return string.Empty;
        }
    }
}
