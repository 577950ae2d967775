// Stand-in for DevExpress (not served by NuGet): DevExpress.Mvvm.UI behaviours (Interaction.Behaviors, ServiceBase, EventToCommand).
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Mvvm.UI
{
    public static class Interaction
    {
        // Registered under another name, so XAML reads the collection through GetBehaviors.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
                element.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection(element));
            return behaviors;
        }
    }

    // A freezable collection of freezables, so bindings on behaviours see the element's DataContext.
    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                foreach (var behavior in e.OldItems?.Cast<Behavior>() ?? Enumerable.Empty<Behavior>())
                    behavior.Detach();
                foreach (var behavior in e.NewItems?.Cast<Behavior>() ?? Enumerable.Empty<Behavior>())
                    behavior.Attach(_owner as FrameworkElement);
            };
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection(_owner);
    }

    public abstract class Behavior : Freezable
    {
        public FrameworkElement AssociatedObject { get; private set; }

        internal void Attach(FrameworkElement element)
        {
            AssociatedObject = element;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    // Registers itself, under its Name and its interfaces, in the services of the element's DataContext.
    [RuntimeNameProperty(nameof(Name))]
    public abstract class ServiceBase : Behavior
    {
        public string Name { get; set; }

        protected override void OnAttached()
        {
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            (AssociatedObject.DataContext as ISupportServices)?.ServiceContainer.RegisterService(Name, this);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            (AssociatedObject.DataContext as ISupportServices)?.ServiceContainer.UnregisterService(this);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as ISupportServices)?.ServiceContainer.UnregisterService(this);
            (e.NewValue as ISupportServices)?.ServiceContainer.RegisterService(Name, this);
        }
    }

    public class EventToCommand : Behavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EventToCommand));

        private EventInfo _event;
        private Delegate _handler;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string EventName { get; set; } = "Loaded";

        public bool PassEventArgsToCommand { get; set; }

        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this,
                typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching() => _event.RemoveEventHandler(AssociatedObject, _handler);

        /// <summary>
        /// The command gets the event args or null: this stub has no CommandParameter or
        /// EventArgsConverter, which DevExpress's EventToCommand offers for choosing the parameter.
        /// </summary>
        private void OnEvent(object sender, EventArgs e)
        {
            var parameter = PassEventArgsToCommand ? e : null;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}
