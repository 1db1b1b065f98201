// Stand-in of Valdanix.Microsoft.Xaml.Behaviors, the re-namespaced Microsoft.Xaml.Behaviors that the
// Dock's views name (the package is not served here): Behavior<T>, attached to an element through
// Interaction.Behaviors, and the Preload the add-in creates at start. Only what the code uses.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Animation;

namespace Valdanix.Microsoft.Xaml.Behaviors
{
    /// <summary>Created at start so that this assembly is loaded before the views need it.</summary>
    public class Preload
    {
        public Preload()
        {
        }
    }

    /// <summary>A behaviour attached to one element; a Freezable so that its bindings see the element's DataContext.</summary>
    public abstract class Behavior : Animatable
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviours of one element; attaches each one added, detaches each one removed.</summary>
    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_owner);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection(_owner);
        }
    }

    /// <summary>The attached property Interaction.Behaviors used in XAML.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
