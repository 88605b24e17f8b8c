// Stand-in for ModernWpfUI (ModernWpf): AutoSuggestBox, a text box with a drop-down list of
// suggestions taken from ItemsSource (shown with DisplayMemberPath or ItemTemplate).
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ModernWpf.Controls
{
    public enum AutoSuggestionBoxTextChangeReason
    {
        UserInput,
        ProgrammaticChange,
        SuggestionChosen
    }

    public class AutoSuggestBoxTextChangedEventArgs : EventArgs
    {
        internal AutoSuggestBoxTextChangedEventArgs(AutoSuggestionBoxTextChangeReason reason) { Reason = reason; }

        public AutoSuggestionBoxTextChangeReason Reason { get; }
    }

    public class AutoSuggestBoxSuggestionChosenEventArgs : EventArgs
    {
        internal AutoSuggestBoxSuggestionChosenEventArgs(object selectedItem) { SelectedItem = selectedItem; }

        public object SelectedItem { get; }
    }

    public class AutoSuggestBoxQuerySubmittedEventArgs : EventArgs
    {
        internal AutoSuggestBoxQuerySubmittedEventArgs(string queryText, object chosenSuggestion)
        {
            QueryText = queryText;
            ChosenSuggestion = chosenSuggestion;
        }

        public string QueryText { get; }
        public object ChosenSuggestion { get; }
    }

    [TemplatePart(Name = "TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "SuggestionsList", Type = typeof(ListView))]
    public class AutoSuggestBox : ItemsControl
    {
        static AutoSuggestBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoSuggestBox), new FrameworkPropertyMetadata(typeof(AutoSuggestBox)));
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(AutoSuggestBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((AutoSuggestBox)d).OnTextChanged((string)e.NewValue), null, false, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
            nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSuggestionListOpenProperty = DependencyProperty.Register(
            nameof(IsSuggestionListOpen), typeof(bool), typeof(AutoSuggestBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string PlaceholderText { get => (string)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
        public bool IsSuggestionListOpen { get => (bool)GetValue(IsSuggestionListOpenProperty); set => SetValue(IsSuggestionListOpenProperty, value); }

        public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs> TextChanged;
        public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxSuggestionChosenEventArgs> SuggestionChosen;
        public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxQuerySubmittedEventArgs> QuerySubmitted;

        private TextBox textBox;
        private ListView list;
        private bool userTyping;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = GetTemplateChild("TextBox") as TextBox;
            list = GetTemplateChild("SuggestionsList") as ListView;
            if (textBox != null)
            {
                textBox.Text = Text;
                textBox.TextChanged += (s, e) =>
                {
                    if (textBox.Text == Text)
                        return;
                    userTyping = true;
                    try { Text = textBox.Text; }
                    finally { userTyping = false; }
                };
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            if (list != null)
                list.PreviewMouseLeftButtonUp += (s, e) =>
                {
                    var container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject);
                    if (container != null)
                        Choose(list.ItemContainerGenerator.ItemFromContainer(container));
                };
        }

        private void OnTextChanged(string text)
        {
            if (textBox != null && textBox.Text != text)
                textBox.Text = text;
            var reason = userTyping ? AutoSuggestionBoxTextChangeReason.UserInput : AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
            TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs(reason));
            if (userTyping)
                OpenIfSuggestions();
        }

        // The list opens by itself while the user types and there is something to suggest.
        private void OpenIfSuggestions()
        {
            if (!string.IsNullOrEmpty(Text) && IsKeyboardFocusWithin)
                IsSuggestionListOpen = HasItems;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            OpenIfSuggestions();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (list == null)
                return;
            switch (e.Key)
            {
                case Key.Down:
                case Key.Up:
                    if (!IsSuggestionListOpen || !HasItems)
                        return;
                    int index = list.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                    list.SelectedIndex = Math.Max(-1, Math.Min(index, list.Items.Count - 1));
                    if (list.SelectedItem != null)
                        list.ScrollIntoView(list.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    object chosen = IsSuggestionListOpen ? list.SelectedItem : null;
                    if (chosen != null)
                        Choose(chosen);
                    QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs(Text, chosen));
                    IsSuggestionListOpen = false;
                    e.Handled = true;
                    break;
                case Key.Escape:
                    IsSuggestionListOpen = false;
                    break;
            }
        }

        /// <summary>
        /// This only closes the list and raises SuggestionChosen: Text keeps what was typed, and no
        /// TextChanged with reason SuggestionChosen follows. The library by default puts the chosen
        /// item's text into the box.
        /// </summary>
        private void Choose(object item)
        {
            IsSuggestionListOpen = false;
            SuggestionChosen?.Invoke(this, new AutoSuggestBoxSuggestionChosenEventArgs(item));
            list.SelectedItem = null;
        }
    }
}
