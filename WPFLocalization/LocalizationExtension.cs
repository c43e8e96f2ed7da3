/*
 * Lets XAML show localized strings. LocalizationExtension returns either the current text as a
 * plain value, or a one-way MultiBinding that reads LocalizedStrings again whenever
 * LocalizationManager reports a UI culture change. LocalizedStrings acts both as the binding
 * source, through its indexer, and as the converter. The inherited OutputMissingKeys attached
 * property decides what a missing key shows.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace WPFLocalization
{
    /// <summary>
    /// {co:LocalizationExtension String=Key}：取字符串表中的文字，UICulture 改变时随之更新
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocalizationExtension : MarkupExtension
    {
        public string String { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // When the target is a DependencyObject but not a dependency property, no binding can
            // be attached, so the text is read once and will not follow later culture changes.
            if (target != null && target.TargetObject is DependencyObject && !(target.TargetProperty is DependencyProperty))
            {
                return LocalizedStrings.Instance[String];
            }
            // The first inner binding reads the indexer for the key. The second reads
            // OutputMissingKeys from the target element itself, which inherits it from its
            // ancestors.
            MultiBinding binding = new MultiBinding() { Converter = LocalizedStrings.Instance, ConverterParameter = String, Mode = BindingMode.OneWay };
            binding.Bindings.Add(new Binding("[" + String + "]") { Source = LocalizedStrings.Instance, Mode = BindingMode.OneWay });
            binding.Bindings.Add(new Binding() { Path = new PropertyPath(LocalizeDictionary.OutputMissingKeysProperty), RelativeSource = RelativeSource.Self, Mode = BindingMode.OneWay });
            return binding.ProvideValue(serviceProvider);
        }
    }

    /// <summary>
    /// {wlang:Loc Key}
    /// </summary>
    public class LocExtension : LocalizationExtension
    {
        public LocExtension(string key)
        {
            String = key;
        }
    }

    /// <summary>
    /// 附加属性 OutputMissingKeys：为 true 时，表中没有的键直接显示键名
    /// </summary>
    public static class LocalizeDictionary
    {
        /// <summary>
        /// The Inherits option passes the value down the element tree, so setting it on a window
        /// covers all its children. The default is false.
        /// </summary>
        public static readonly DependencyProperty OutputMissingKeysProperty = DependencyProperty.RegisterAttached("OutputMissingKeys", typeof(bool), typeof(LocalizeDictionary),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetOutputMissingKeys(DependencyObject obj)
        {
            return (bool)obj.GetValue(OutputMissingKeysProperty);
        }

        public static void SetOutputMissingKeys(DependencyObject obj, bool value)
        {
            obj.SetValue(OutputMissingKeysProperty, value);
        }
    }

    /// <summary>
    /// 绑定源：索引器取当前语言的文字，UICulture 改变时通知全部绑定
    /// </summary>
    internal class LocalizedStrings : INotifyPropertyChanged, IMultiValueConverter
    {
        public static readonly LocalizedStrings Instance = new LocalizedStrings();

        public event PropertyChangedEventHandler PropertyChanged;

        private LocalizedStrings()
        {
            // Raising the change for Binding.IndexerName refreshes every indexer binding at once,
            // whatever key it uses. The handler is never removed, and the instance lives for the
            // whole process.
            LocalizationManager.UICultureChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Binding.IndexerName));
        }

        public string this[string key]
        {
            // Returns null when the key is absent from the resources.
            get { return LocalizationManager.ResourceManager.GetString(key); }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is string)
            {
                return values[0];
            }
            // Example: for a missing key, values[0] is null, so the key itself (parameter) is
            // shown if OutputMissingKeys is true, and null otherwise.
            return (values[1] is bool && (bool)values[1]) ? parameter : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both inner bindings are one-way, so this is never called.
            throw new NotSupportedException();
        }
    }
}
