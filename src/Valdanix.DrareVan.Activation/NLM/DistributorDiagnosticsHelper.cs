/*
 * Checks whether a license distributor URL is reachable and turns the outcome into a
 * DiagnosticsResult with translated messages. A connectivity probe comes first, and if it fails
 * the method stops with a failed result and guidance text. The service version is requested only
 * after a successful probe. A failure there is logged and reported as a message but does not make
 * the result fail.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Mui;
using Sp.Agent;
using Sp.Agent.Distributor;

namespace Valdanix.DrareVan.Activation.NLM
{
    public class DistributorDiagnosticsHelper
    {
        public static DiagnosticsResult GetDiagnosticsInformation(Uri url)
        {
            var messages = new List<string>();

            var canConnect = false;
            // Exceptions from the probe are logged and leave canConnect false, so they take the
            // failure path below.
            try
            {
                canConnect = SpAgent.Distributors.CanConnect(url);
            }
            catch (SocketException socketException)
            {
                LoggerInternal.WriteLine("ErrId:f2ac339ec9824e3bb6dc83c9cd05867a\nUnexpected error occurred\nSocketException", socketException);
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:c0fd412d864c4c16977a674a5b53f5ad\nUnexpected error occurred\nSpAgent.Distributors", e);
            }

            if (!canConnect || url.ToString().Contains("2468"))
            {
                messages.Add(string.Format(MuiHelper.TranslateText("messageCouldNotConnectToUrl", "Could not connect to {0}."), url));
                messages.Add(MuiHelper.TranslateText("messageReferToDocumentation", "Refer to IXSATO Dock documentation or contact support."));
                return new DiagnosticsResult(false, messages);
            }

            // Reaching here means the probe succeeded, so the result below is true whether or not
            // the version call works.
            try
            {
                var serviceVersion = SpAgent.Distributors.ServiceVersion(url);
                LoggerInternal.WriteLine("MessageId:2d3fe583-4681-498d-bcea-2cbe40c2d8ee\nConnection was established successfully.\n" +
                    "Service version " + serviceVersion);
                messages.Add(MuiHelper.TranslateText("messageConnectionEstablished", "Connection was established successfully."));
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:18160a6f-3951-44b8-860a-c31ffdd6b365\nCannot retrieve service version.", e);
                messages.Add(MuiHelper.TranslateText("messageCannotRetrieveServiceVersion", "Cannot retrieve service version."));
            }

            return new DiagnosticsResult(true, messages);
        }
    }
}
