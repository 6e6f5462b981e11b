using System.Collections.Generic;
using System.ComponentModel;

namespace Zalbefen.Model.Validation
{
    /// <summary>
    /// An <see cref="IRuleProvider"/> returns <see cref="PropertyRule"/>s for a specific <see cref="PropertyDescriptor"/>.
    /// </summary>
    public interface IRuleProvider
    {
        /// <summary>
        /// Gets the validation rules for the specified <see cref="PropertyDescriptor"/>.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> for which to retrieve its rules.</param>
        /// <returns>The validation rules for the specified <see cref="PropertyDescriptor"/>.</returns>
        IEnumerable<PropertyRule> GetRules(PropertyDescriptor property);
    }
}
