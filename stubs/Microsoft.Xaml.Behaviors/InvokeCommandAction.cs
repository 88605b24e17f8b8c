// Stand-in for Microsoft.Xaml.Behaviors.Wpf (NuGet): InvokeCommandAction, the action that calls a
// bound command when its EventTrigger fires.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>When true and CommandParameter is not set, the event args are the parameter.</summary>
        public bool PassEventArgsToCommand { get; set; }

        internal void Invoke(object eventArgs)
        {
            object parameter = CommandParameter ?? (PassEventArgsToCommand ? eventArgs : null);
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
