// Stand-in for MaterialDesignThemes (MaterialDesignThemes.Wpf), which no registry serves: the XAML keeps its xmlns,
// and the controls take their plain templates from Themes/Generic.xaml.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
