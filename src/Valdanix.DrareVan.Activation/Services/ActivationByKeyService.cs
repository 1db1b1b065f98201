/*
 * Activates the product online with a key and maps the outcome to an ActivationByKeyResult. A
 * faulted activation task becomes a Failed result. Its message is picked from the flattened
 * exceptions by CollectActivationExceptionMessage, which also shortens two known server texts. Any
 * other exception is logged, and its full text is returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Valdanix.DrareVan.Services.Logger;
using Sp.Agent;
using Sp.Agent.Activation;

namespace Valdanix.DrareVan.Activation.Services
{
    public class ActivationByKeyService
    {
        public async Task<ActivationByKeyResult> ActivateAppsAsync(string activationKey)
        {
            try
            {
                // ContinueWith handles a faulted task itself, so awaiting it does not rethrow
                // activation errors; the catch only sees other exceptions.
                return await SpAgent.Product.Activation.OnlineActivateAsync(activationKey).ContinueWith(task =>
                {
                    // Flatten merges nested AggregateExceptions so the inner list below holds the
                    // actual causes.
                    return task.IsFaulted == false
                        ? new ActivationByKeyResult(ActivationResult.Succeed, string.Empty)
                        : new ActivationByKeyResult(ActivationResult.Failed, CollectActivationExceptionMessage(task.Exception.Flatten()));
                });
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:fab6ea792c064442b2b9cf2af3d86aac\nUnexpected error occurred", e);
                return new ActivationByKeyResult(ActivationResult.Failed, e.ToString());
            }
        }

        private string CollectActivationExceptionMessage(Exception activationException)
        {
            // Stays empty for a null exception or if picking a message throws.
            var truncatedMessage = string.Empty;
            try
            {
                if (activationException != null)
                {
                    var aggregateException = activationException as AggregateException;

                    // When every cause is a server exception, or there is exactly one cause, only
                    // the first message is kept; several mixed causes fall back to the full
                    // ToString text.
                    if (aggregateException != null && aggregateException.InnerExceptions.All(x => x is ActivationServerException))
                    {
                        truncatedMessage = aggregateException.InnerExceptions[0].Message;
                    }
                    else if (aggregateException != null && aggregateException.InnerExceptions.All(x => x is ProductIdMismatchActivationServerException))
                    {
                        truncatedMessage = aggregateException.InnerExceptions[0].Message;
                    }
                    else if (aggregateException != null && aggregateException.InnerExceptions.Count == 1)
                    {
                        truncatedMessage = aggregateException.InnerExceptions[0].Message;
                    }
                    else
                    {
                        truncatedMessage = activationException.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                LoggerInternal.WriteLine("ErrId:47bf89882f2a4fe1ba8d3f935270bf60\nActivating apps failure", e);
            }

            // Replaces two known server texts with shorter wording; other messages are returned
            // unchanged.
            if (truncatedMessage.Contains("The license associated with the provided key is for a Distributor license, but the request was not sent from a Distributor runtime."))
            {
                truncatedMessage = "The license associated with the provided key is for a Network License Server (NLM).";
            }
            else if (truncatedMessage.Contains("The License associated with the provided key has Expired."))
            {
                truncatedMessage = "The License associated with the provided key has Expired.";
            }

            return truncatedMessage;
        }
    }
}
