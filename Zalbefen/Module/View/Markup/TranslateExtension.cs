using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Markup
{
    /// <summary>
    /// Provides the translation of an id; the text follows the translation service's language.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class TranslateExtension : MarkupExtension
    {
        /// <summary>
        /// Translates its parameter, or else the bound value, as a translation id.
        /// </summary>
        public static readonly IValueConverter Converter = new TranslateConverter();

        public TranslateExtension()
        {
        }

        public TranslateExtension(string id)
        {
            Id = id;
        }

        [ConstructorArgument("id")]
        public string Id { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return CreateBinding(Id).ProvideValue(serviceProvider);
        }

        /// <summary>
        /// Creates a binding to the translation of the id, read again whenever the language
        /// changes.
        /// </summary>
        public static BindingBase CreateBinding(string id)
        {
            return new Binding("Language") { Source = ServiceLocator.GetService<ITranslationService>(), Mode = BindingMode.OneWay, Converter = Converter, ConverterParameter = id };
        }

        private sealed class TranslateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var id = (parameter ?? value) as string;
                return id == null ? null : ServiceLocator.GetService<ITranslationService>().Translate(id);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
