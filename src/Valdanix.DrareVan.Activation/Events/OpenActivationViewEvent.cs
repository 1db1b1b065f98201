/*
 * Prism event whose args carry a single System.Type, exposed as ViewModelType.
 */
using Prism.Events;
using System;

namespace Valdanix.DrareVan.Activation.Events
{
    public class OpenActivationViewEvent : PubSubEvent<OpenActivationViewEventArgs>
    {

    }

    public class OpenActivationViewEventArgs
    {
        public Type ViewModelType { get; set; }
    }
}
