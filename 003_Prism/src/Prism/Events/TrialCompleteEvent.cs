using Prism.Events;

namespace Valdanix.DrareVan.Events
{
    public enum TrialCompletionStatus
    {
        CompletedWithConfirmation,
        Cancelled
    }
    public class TrialCompleteEvent : PubSubEvent<TrialCompleteEventArgs> { }

    public class TrialCompleteEventArgs
    {
        public TrialCompletionStatus CompletionStatus { get; set; }
    }
}
