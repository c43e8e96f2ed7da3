using System.Windows.Markup;

[assembly: XmlnsDefinition("http://wpflocalization.com/xaml", "WPFLocalization")]
