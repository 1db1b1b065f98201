/*
 * Outcome of a key activation: a Failed or Succeed state and a message.
 */
namespace Valdanix.DrareVan.Activation.Services
{
    public enum ActivationResult
    {
        Failed,
        Succeed
    }

    public class ActivationByKeyResult
    {
        public ActivationResult State { get; private set; }
        /// <summary>
        /// Empty when ActivationByKeyService reports success.
        /// </summary>
        public string Message { get; private set; }

        public ActivationByKeyResult(ActivationResult state, string activationResultMessage)
        {
            State = state;
            Message = activationResultMessage;
        }
    }
}
