// Stand-in for Microsoft.Xaml.Behaviors.Wpf (NuGet): the Interaction.Triggers / EventTrigger part
// that the app's XAML uses to turn an element's event into a command call.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        // Registered under another name so that XAML goes through GetTriggers, which creates the
        // collection. Being Freezable values, the triggers and their actions get the element as
        // inheritance context, so their bindings see its DataContext and names.
        public static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(FreezableCollection<EventTrigger>), typeof(Interaction));

        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject obj)
        {
            var triggers = (FreezableCollection<EventTrigger>)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new FreezableCollection<EventTrigger>();
                obj.SetValue(TriggersProperty, triggers);
                ((INotifyCollectionChanged)triggers).CollectionChanged += (s, e) =>
                {
                    if (e.NewItems != null)
                        foreach (EventTrigger trigger in e.NewItems)
                            trigger.Attach(obj);
                };
            }
            return triggers;
        }
    }

    /// <summary>Runs its actions, with the event args, each time the element raises EventName.</summary>
    [ContentProperty("Actions")]
    public class EventTrigger : Freezable
    {
        static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        public EventTrigger()
        {
            SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
        }

        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions
        {
            get { return (FreezableCollection<InvokeCommandAction>)GetValue(ActionsPropertyKey.DependencyProperty); }
        }

        internal void Attach(DependencyObject obj)
        {
            // Like the library, events other than Loaded are hooked once the element has loaded,
            // so selections made by the first binding pass raise no command.
            if (obj is FrameworkElement element && !element.IsLoaded && EventName != "Loaded")
            {
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, e) => { element.Loaded -= onLoaded; Hook(obj); };
                element.Loaded += onLoaded;
                return;
            }
            Hook(obj);
        }

        void Hook(DependencyObject obj)
        {
            EventInfo info = obj.GetType().GetEvent(EventName);
            MethodInfo method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            info.AddEventHandler(obj, Delegate.CreateDelegate(info.EventHandlerType, this, method));
        }

        void OnEvent(object sender, object eventArgs)
        {
            foreach (InvokeCommandAction action in Actions)
                action.Invoke(eventArgs);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }
}
