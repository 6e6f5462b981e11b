using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Zalbefen.Module.View.Markup {
    /// <summary>
    /// Binds to a named brush in the shared colour dictionary, so replacing that entry recolours
    /// every place that uses the name.
    /// </summary>
    public class DynamicColor : MarkupExtension {
        public DynamicColor() {
        }

        public DynamicColor(string name) {
            Name = name;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            if (!string.IsNullOrEmpty(Name)) {
                // The first use of a name seeds the entry from Default, for example "Red" or
                // "#FF0000". Defaults given by later uses of the same name are ignored, and no
                // Default seeds no brush.
                if (!DynamicColorDictionary.Instance.ContainsKey(Name))
                    DynamicColorDictionary.Instance[Name] = Default != null ? new BrushConverter().ConvertFrom(Default) as Brush : null;

                Binding binding = new Binding(string.Format(".[{0}]", Name)) {
                    Source = DynamicColorDictionary.Instance
                };

                return binding.ProvideValue(serviceProvider);
            }

            // An empty or missing name yields no value.
            return null;
        }

        [ConstructorArgument("name")]
        public string Name { get; set; }

        public object Default { get; set; }
    }
}
