// Stand-in for ModernWpfUI (ModernWpf): ThemeManager, ElementTheme, TypedEventHandler and the two
// resource dictionaries an App.xaml merges (ThemeResources: dark colours and brushes;
// XamlControlsResources: default styles for TextBox, PasswordBox and Button).
// Only the dark theme exists here; RequestedTheme is stored but changes nothing.
using System;
using System.Windows;
using System.Windows.Media;

namespace ModernWpf
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum ElementTheme
    {
        Default,
        Light,
        Dark
    }

    public class ThemeManager : DependencyObject
    {
        static readonly Color DefaultAccent = Color.FromRgb(0x00, 0x78, 0xD7);

        public static ThemeManager Current { get; } = new ThemeManager();

        private ThemeManager() { }

        public static readonly DependencyProperty AccentColorProperty = DependencyProperty.Register(
            nameof(AccentColor), typeof(Color?), typeof(ThemeManager),
            new PropertyMetadata(null, (d, e) => ((ThemeManager)d).ApplyAccent()));

        public Color? AccentColor
        {
            get => (Color?)GetValue(AccentColorProperty);
            set => SetValue(AccentColorProperty, value);
        }

        public Color ActualAccentColor => AccentColor ?? DefaultAccent;

        internal void ApplyAccent()
        {
            ThemeResources.Current?.SetAccent(ActualAccentColor);
        }

        public static readonly DependencyProperty RequestedThemeProperty = DependencyProperty.RegisterAttached(
            "RequestedTheme", typeof(ElementTheme), typeof(ThemeManager), new PropertyMetadata(ElementTheme.Default));

        public static ElementTheme GetRequestedTheme(FrameworkElement element) => (ElementTheme)element.GetValue(RequestedThemeProperty);

        public static void SetRequestedTheme(FrameworkElement element, ElementTheme value) => element.SetValue(RequestedThemeProperty, value);
    }

    /// <summary>Dark theme colours and brushes (Themes/Colors.xaml) plus the accent colour keys.</summary>
    public class ThemeResources : ResourceDictionary
    {
        internal static ThemeResources Current { get; private set; }

        public ThemeResources()
        {
            MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ModernWpf;component/Themes/Colors.xaml") });
            Current = this;
            ThemeManager.Current.ApplyAccent();
        }

        internal void SetAccent(Color color)
        {
            this["SystemAccentColor"] = color;
            this["SystemControlHighlightAccentBrush"] = new SolidColorBrush(color);
        }
    }

    /// <summary>Implicit default styles for TextBox, PasswordBox and Button (Themes/Implicit.xaml).</summary>
    public class XamlControlsResources : ResourceDictionary
    {
        public XamlControlsResources()
        {
            MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ModernWpf;component/Themes/Implicit.xaml") });
        }
    }
}
