// Stand-in for ModernWpfUI (ModernWpf): NavigationView (a side pane of menu items beside its
// Content), NavigationViewItem and SplitView. The default templates (Themes/Controls.xaml) have the
// parts the app reads: RootGrid, MenuItemsScrollViewer, FooterItemsScrollViewer, a SplitView whose
// template has WidthGrid (the pane, as wide as it is shown), and on each item a
// NavigationViewItemPresenter with the visual states Normal, PointerOver and Pressed.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ModernWpf.Controls
{
    /// <summary>
    /// Only SelectedItem is carried here; the library's args also give IsSettingsSelected and
    /// SelectedItemContainer.
    /// </summary>
    public class NavigationViewSelectionChangedEventArgs : EventArgs
    {
        internal NavigationViewSelectionChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }

        public object SelectedItem { get; }
    }

    [TemplatePart(Name = "RootGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "MenuItemsScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "FooterItemsScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "TogglePaneButton", Type = typeof(Button))]
    public class NavigationView : ContentControl
    {
        static NavigationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
        }

        /// <summary>
        /// No Settings item is created in this stub, unlike the library's NavigationView, which
        /// adds one to the pane by default because IsSettingsVisible is true there.
        /// </summary>
        public NavigationView()
        {
            MenuItems = Items();
            FooterMenuItems = Items();
        }

        private ObservableCollection<object> Items()
        {
            var items = new ObservableCollection<object>();
            items.CollectionChanged += OnItemsChanged;
            return items;
        }

        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
            nameof(IsPaneOpen), typeof(bool), typeof(NavigationView),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(NavigationView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NavigationView)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        /// <summary>
        /// This stub defaults OpenPaneLength to 260, while the library's NavigationView defaults it
        /// to 320.
        /// </summary>
        public static readonly DependencyProperty OpenPaneLengthProperty = DependencyProperty.Register(
            nameof(OpenPaneLength), typeof(double), typeof(NavigationView), new PropertyMetadata(260.0));
        public static readonly DependencyProperty CompactPaneLengthProperty = DependencyProperty.Register(
            nameof(CompactPaneLength), typeof(double), typeof(NavigationView), new PropertyMetadata(48.0));

        public bool IsPaneOpen { get => (bool)GetValue(IsPaneOpenProperty); set => SetValue(IsPaneOpenProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public double OpenPaneLength { get => (double)GetValue(OpenPaneLengthProperty); set => SetValue(OpenPaneLengthProperty, value); }
        public double CompactPaneLength { get => (double)GetValue(CompactPaneLengthProperty); set => SetValue(CompactPaneLengthProperty, value); }

        /// <summary>Items of the pane (NavigationViewItem), top to bottom.</summary>
        public IList MenuItems { get; }

        /// <summary>Items at the bottom of the pane.</summary>
        public IList FooterMenuItems { get; }

        public static readonly DependencyProperty PaneFooterProperty = DependencyProperty.Register(
            nameof(PaneFooter), typeof(UIElement), typeof(NavigationView), new PropertyMetadata(null));
        public UIElement PaneFooter { get => (UIElement)GetValue(PaneFooterProperty); set => SetValue(PaneFooterProperty, value); }

        public event TypedEventHandler<NavigationView, NavigationViewSelectionChangedEventArgs> SelectionChanged;

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList();
                for (var e = base.LogicalChildren; e != null && e.MoveNext();)
                    children.Add(e.Current);
                children.AddRange(MenuItems);
                children.AddRange(FooterMenuItems);
                return children.GetEnumerator();
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (object item in e.OldItems)
                {
                    RemoveLogicalChild(item);
                    if (item is NavigationViewItem nvi)
                        nvi.Owner = null;
                }
            if (e.NewItems != null)
                foreach (object item in e.NewItems)
                {
                    AddLogicalChild(item);
                    if (item is NavigationViewItem nvi)
                    {
                        nvi.Owner = this;
                        if (nvi.IsSelected)
                            SelectedItem = nvi;
                    }
                }
        }

        private void OnSelectedItemChanged(object oldItem, object newItem)
        {
            if (oldItem is NavigationViewItem oldNvi)
                oldNvi.IsSelected = false;
            if (newItem is NavigationViewItem newNvi)
                newNvi.IsSelected = true;
            SelectionChanged?.Invoke(this, new NavigationViewSelectionChangedEventArgs(newItem));
        }

        internal void OnItemIsSelectedChanged(NavigationViewItem item, bool isSelected)
        {
            if (isSelected)
                SelectedItem = item;
            else if (SelectedItem == item)
                SelectedItem = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("TogglePaneButton") is Button toggle)
                toggle.Click += (s, e) => IsPaneOpen = !IsPaneOpen;

            // Callers look the scroll viewers up with RootGrid.FindName, so RootGrid gets a name
            // scope holding them unless the template already gave it one.
            if (GetTemplateChild("RootGrid") is FrameworkElement rootGrid && NameScope.GetNameScope(rootGrid) == null)
            {
                var scope = new NameScope();
                foreach (string name in new[] { "MenuItemsScrollViewer", "FooterItemsScrollViewer" })
                    if (GetTemplateChild(name) is ScrollViewer viewer)
                        scope.RegisterName(name, viewer);
                NameScope.SetNameScope(rootGrid, scope);
            }
        }
    }

    [TemplatePart(Name = "NavigationViewItemPresenter", Type = typeof(ContentControl))]
    public class NavigationViewItem : ContentControl
    {
        static NavigationViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItem), new FrameworkPropertyMetadata(typeof(NavigationViewItem)));
        }

        internal NavigationView Owner { get; set; }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(NavigationViewItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => { var item = (NavigationViewItem)d; item.Owner?.OnItemIsSelectedChanged(item, (bool)e.NewValue); }));
        /// <summary>
        /// Icon accepts any object in this stub. The library types it as IconElement, so an Image
        /// or a plain TextBlock set as Icon would not be accepted there.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(object), typeof(NavigationViewItem), new PropertyMetadata(null));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>Shown in the 48 px column left of Content (any element, e.g. a glyph TextBlock or an Image).</summary>
        public object Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

        private void GoToPresenterState(string state)
        {
            if (Template?.FindName("NavigationViewItemPresenter", this) is FrameworkElement presenter)
                VisualStateManager.GoToState(presenter, state, true);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            GoToPresenterState("PointerOver");
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            pressed = false;
            GoToPresenterState("Normal");
        }

        // Only a press that reached the item (not one a Preview handler marked handled) selects it on release.
        private bool pressed;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            pressed = true;
            GoToPresenterState("Pressed");
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            GoToPresenterState(IsMouseOver ? "PointerOver" : "Normal");
            if (pressed)
                IsSelected = true;
            pressed = false;
            e.Handled = true;
        }
    }

    /// <summary>A pane (Pane) left of Content; the pane is OpenPaneLength wide while IsPaneOpen,
    /// otherwise CompactPaneLength.</summary>
    [TemplatePart(Name = "WidthGrid", Type = typeof(Grid))]
    [ContentProperty(nameof(Content))]
    public class SplitView : Control
    {
        static SplitView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitView), new FrameworkPropertyMetadata(typeof(SplitView)));
        }

        /// <summary>
        /// This stub has no DisplayMode. The library's SplitView defaults to Overlay, where a
        /// closed pane is hidden rather than CompactPaneLength wide; only the compact display modes
        /// keep it at that width.
        /// </summary>
        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
            nameof(IsPaneOpen), typeof(bool), typeof(SplitView),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty PaneProperty = DependencyProperty.Register(
            nameof(Pane), typeof(object), typeof(SplitView), new PropertyMetadata(null));
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(SplitView), new PropertyMetadata(null));
        public static readonly DependencyProperty OpenPaneLengthProperty = DependencyProperty.Register(
            nameof(OpenPaneLength), typeof(double), typeof(SplitView), new PropertyMetadata(320.0));
        public static readonly DependencyProperty CompactPaneLengthProperty = DependencyProperty.Register(
            nameof(CompactPaneLength), typeof(double), typeof(SplitView), new PropertyMetadata(48.0));

        public bool IsPaneOpen { get => (bool)GetValue(IsPaneOpenProperty); set => SetValue(IsPaneOpenProperty, value); }
        public object Pane { get => GetValue(PaneProperty); set => SetValue(PaneProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public double OpenPaneLength { get => (double)GetValue(OpenPaneLengthProperty); set => SetValue(OpenPaneLengthProperty, value); }
        public double CompactPaneLength { get => (double)GetValue(CompactPaneLengthProperty); set => SetValue(CompactPaneLengthProperty, value); }
    }
}
