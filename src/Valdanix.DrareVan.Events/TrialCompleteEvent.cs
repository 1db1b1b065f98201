/*
 * Prism event that reports a trial outcome through an enum with alias names.
 */
using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public enum TrialCompletionStatus
    {
        CompletedWithConfirmation,
        Cancelled,
        // the names the publishers and subscribers use
        Success = CompletedWithConfirmation,
        Succeeded = CompletedWithConfirmation,
        Failed = Cancelled
    }
    public class TrialCompleteEvent : PubSubEvent<TrialCompleteEventArgs> { }

    public class TrialCompleteEventArgs
    {
        public TrialCompletionStatus CompletionStatus { get; set; }
    }
}
