// Stand-in for ModernWpfUI (ModernWpf): ContentDialog and its enums and event args. An open dialog
// lives in an adorner over its owner window's content, so it is part of that window's visual tree;
// it covers the window, and its Content keeps the dialog as logical parent.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ModernWpf.Controls
{
    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary
    }

    public enum ContentDialogButton
    {
        None,
        Primary,
        Secondary,
        Close
    }

    public class ContentDialogOpenedEventArgs : EventArgs
    {
    }

    public class ContentDialogClosingEventArgs : EventArgs
    {
        internal ContentDialogClosingEventArgs(ContentDialogResult result) { Result = result; }

        public ContentDialogResult Result { get; }
        public bool Cancel { get; set; }
    }

    public class ContentDialogClosedEventArgs : EventArgs
    {
        internal ContentDialogClosedEventArgs(ContentDialogResult result) { Result = result; }

        public ContentDialogResult Result { get; }
    }

    public class ContentDialogButtonClickEventArgs : EventArgs
    {
        // One count for the handlers themselves plus one per deferral not yet completed.
        private int pending = 1;
        private readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();

        internal ContentDialogButtonClickEventArgs() { }

        public bool Cancel { get; set; }

        public ContentDialogButtonClickDeferral GetDeferral()
        {
            pending++;
            return new ContentDialogButtonClickDeferral(Release);
        }

        internal Task Completion => done.Task;

        internal void Release()
        {
            if (--pending == 0)
                done.TrySetResult(true);
        }
    }

    public class ContentDialogButtonClickDeferral
    {
        private Action complete;

        internal ContentDialogButtonClickDeferral(Action complete) { this.complete = complete; }

        public void Complete()
        {
            complete?.Invoke();
            complete = null;
        }
    }

    [TemplatePart(Name = "PrimaryButton", Type = typeof(Button))]
    [TemplatePart(Name = "SecondaryButton", Type = typeof(Button))]
    [TemplatePart(Name = "CloseButton", Type = typeof(Button))]
    public class ContentDialog : ContentControl
    {
        static ContentDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
        }

        private static PropertyMetadata ButtonsMetadata(object defaultValue) =>
            new PropertyMetadata(defaultValue, (d, e) => ((ContentDialog)d).UpdateButtons());

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(object), typeof(ContentDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty PrimaryButtonTextProperty = DependencyProperty.Register(
            nameof(PrimaryButtonText), typeof(string), typeof(ContentDialog), ButtonsMetadata(null));
        public static readonly DependencyProperty SecondaryButtonTextProperty = DependencyProperty.Register(
            nameof(SecondaryButtonText), typeof(string), typeof(ContentDialog), ButtonsMetadata(null));
        public static readonly DependencyProperty CloseButtonTextProperty = DependencyProperty.Register(
            nameof(CloseButtonText), typeof(string), typeof(ContentDialog), ButtonsMetadata(null));
        public static readonly DependencyProperty IsPrimaryButtonEnabledProperty = DependencyProperty.Register(
            nameof(IsPrimaryButtonEnabled), typeof(bool), typeof(ContentDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty IsSecondaryButtonEnabledProperty = DependencyProperty.Register(
            nameof(IsSecondaryButtonEnabled), typeof(bool), typeof(ContentDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty DefaultButtonProperty = DependencyProperty.Register(
            nameof(DefaultButton), typeof(ContentDialogButton), typeof(ContentDialog), ButtonsMetadata(ContentDialogButton.None));

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
        public string SecondaryButtonText { get => (string)GetValue(SecondaryButtonTextProperty); set => SetValue(SecondaryButtonTextProperty, value); }
        public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }
        public bool IsPrimaryButtonEnabled { get => (bool)GetValue(IsPrimaryButtonEnabledProperty); set => SetValue(IsPrimaryButtonEnabledProperty, value); }
        public bool IsSecondaryButtonEnabled { get => (bool)GetValue(IsSecondaryButtonEnabledProperty); set => SetValue(IsSecondaryButtonEnabledProperty, value); }
        public ContentDialogButton DefaultButton { get => (ContentDialogButton)GetValue(DefaultButtonProperty); set => SetValue(DefaultButtonProperty, value); }

        /// <summary>The window the dialog covers; when null, the active window, else the last visible one.</summary>
        public Window Owner { get; set; }

        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> PrimaryButtonClick;
        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> SecondaryButtonClick;
        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> CloseButtonClick;
        public event TypedEventHandler<ContentDialog, ContentDialogOpenedEventArgs> Opened;
        public event TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs> Closing;
        public event TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs> Closed;

        private Button primaryButton, secondaryButton, closeButton;
        private DialogAdorner adorner;
        private TaskCompletionSource<ContentDialogResult> result;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            primaryButton = Hook("PrimaryButton", ContentDialogButton.Primary);
            secondaryButton = Hook("SecondaryButton", ContentDialogButton.Secondary);
            closeButton = Hook("CloseButton", ContentDialogButton.Close);
            UpdateButtons();
        }

        private Button Hook(string name, ContentDialogButton which)
        {
            var button = GetTemplateChild(name) as Button;
            if (button != null)
                button.Click += (s, e) => OnButtonClick(which);
            return button;
        }

        private void UpdateButtons()
        {
            Show(primaryButton, PrimaryButtonText, ContentDialogButton.Primary);
            Show(secondaryButton, SecondaryButtonText, ContentDialogButton.Secondary);
            Show(closeButton, CloseButtonText, ContentDialogButton.Close);
        }

        private void Show(Button button, string text, ContentDialogButton which)
        {
            if (button == null)
                return;
            button.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            button.IsDefault = DefaultButton == which;
        }

        private async void OnButtonClick(ContentDialogButton which)
        {
            var args = new ContentDialogButtonClickEventArgs();
            var handler = which == ContentDialogButton.Primary ? PrimaryButtonClick
                : which == ContentDialogButton.Secondary ? SecondaryButtonClick : CloseButtonClick;
            handler?.Invoke(this, args);
            args.Release();
            await args.Completion;
            if (!args.Cancel)
                Close(which == ContentDialogButton.Primary ? ContentDialogResult.Primary
                    : which == ContentDialogButton.Secondary ? ContentDialogResult.Secondary : ContentDialogResult.None);
        }

        /// <summary>Opens the dialog over its window; completes with the button that closed it
        /// (None for Escape, the close button or Hide()).</summary>
        public Task<ContentDialogResult> ShowAsync()
        {
            // While this dialog is open, a second call returns the same task, and nothing stops a
            // different dialog from opening at the same time. The library instead throws
            // InvalidOperationException when any ContentDialog is already open.
            if (result != null)
                return result.Task;

            var windows = Application.Current.Windows.OfType<Window>();
            Window window = Owner
                ?? windows.FirstOrDefault(w => w.IsActive)
                ?? windows.LastOrDefault(w => w.IsVisible)
                ?? Application.Current.MainWindow;
            var root = (UIElement)window.Content;
            adorner = new DialogAdorner(root, this);
            AdornerLayer.GetAdornerLayer(root).Add(adorner);
            result = new TaskCompletionSource<ContentDialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var shown = result;

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (result != shown)
                    return;
                if (!IsKeyboardFocusWithin)
                    Focus();
                Opened?.Invoke(this, new ContentDialogOpenedEventArgs());
            }));
            return shown.Task;
        }

        /// <summary>Closes the dialog with result None.</summary>
        public void Hide()
        {
            Close(ContentDialogResult.None);
        }

        private void Close(ContentDialogResult dialogResult)
        {
            if (result == null)
                return;

            var closing = new ContentDialogClosingEventArgs(dialogResult);
            Closing?.Invoke(this, closing);
            if (closing.Cancel || result == null)
                return;

            AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
            adorner.Release();
            adorner = null;
            var finished = result;
            result = null;
            Closed?.Invoke(this, new ContentDialogClosedEventArgs(dialogResult));
            finished.SetResult(dialogResult);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape && !e.Handled)
            {
                e.Handled = true;
                Hide();
            }
        }

        /// <summary>Hosts an open dialog over the whole adorned element (the window's content).</summary>
        private sealed class DialogAdorner : Adorner
        {
            private ContentDialog dialog;

            public DialogAdorner(UIElement adorned, ContentDialog dialog) : base(adorned)
            {
                this.dialog = dialog;
                AddVisualChild(dialog);
            }

            public void Release()
            {
                RemoveVisualChild(dialog);
                dialog = null;
            }

            protected override int VisualChildrenCount => dialog == null ? 0 : 1;

            protected override Visual GetVisualChild(int index) => dialog;

            protected override Size MeasureOverride(Size constraint)
            {
                Size size = AdornedElement.RenderSize;
                dialog?.Measure(size);
                return size;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                dialog?.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
