/*
 * Defines a Prism event whose payload names a view model by its System.Type, with two optional
 * ProductModel references alongside it.
 */
using Valdanix.DrareVan.Models;
using Prism.Events;
using System;

namespace Valdanix.DrareVan.Events
{
    public class OpenViewEvent : PubSubEvent<OpenViewEventArgs> { }

    public class OpenViewEventArgs
    {
        public Type ViewModelType { get; set; }
        public ProductModel Pack { get; set; }
        public ProductModel PackGroup { get; set; }
    }
}
