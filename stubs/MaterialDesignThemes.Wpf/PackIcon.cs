// Stand-in for MaterialDesignThemes' PackIcon, PackIconKind and HintAssist: plain controls with only what the program's XAML sets.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The icons the program names.
    /// </summary>
    public enum PackIconKind
    {
        CellphoneSettings,
        Check,
        Close,
        CodeLess,
        ContentSave,
        ContentSaveSettings,
        Developer,
        InformationCircle,
        Network,
        Plus,
        Search,
        SkullCrossbones
    }

    /// <summary>
    /// An icon: it shows the first letter of its kind.
    /// </summary>
    public class PackIcon : Label
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register("Kind", typeof(PackIconKind), typeof(PackIcon),
                new PropertyMetadata(PackIconKind.Check, (d, e) => ((PackIcon)d).Content = e.NewValue.ToString().Substring(0, 1)));

        public PackIcon()
        {
            Padding = new Thickness(0);
            Content = Kind.ToString().Substring(0, 1);
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }

    /// <summary>
    /// The hint text of an input control.
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null));

        public static void SetHint(DependencyObject element, object value) { element.SetValue(HintProperty, value); }

        public static object GetHint(DependencyObject element) { return element.GetValue(HintProperty); }
    }
}
