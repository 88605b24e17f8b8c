// Stand-in for ModernWpfUI (ModernWpf): maps the library's namespaces to its XAML namespace and
// points WPF at Themes/Generic.xaml for the controls' default styles.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls.Primitives")]
[assembly: XmlnsPrefix("http://schemas.modernwpf.com/2019", "ui")]
