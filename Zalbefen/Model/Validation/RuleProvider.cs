/*
 * Collects validation rules for a property from a registry of rule sources, queried in
 * registration order. Two sources are built in: one turns data-annotation validation attributes
 * into rules, the other reads a LINQ to SQL column mapping through reflection and derives a
 * required rule and a string length rule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Zalbefen.Model.Validation
{
    public static class RuleProvider
    {
        #region Fields

        public static readonly IRuleProvider DataAnnotations = new DataAnnotationsRuleProvider();
        public static readonly IRuleProvider LinqToSql = new LinqToSqlRuleProvider();
        /// <summary>
        /// Starts with the two built-in providers; Add appends, so custom providers are consulted
        /// after them.
        /// </summary>
        private static readonly List<IRuleProvider> providers = new List<IRuleProvider>();

        #endregion

        #region Constructors

        static RuleProvider()
        {
            providers.Add(DataAnnotations);
            providers.Add(LinqToSql);
        }

        #endregion

        #region Methods

        public static void Add(IRuleProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            // A provider already present, judged by its Equals, is ignored, so its rules never
            // appear twice.
            if (!providers.Contains(provider))
                providers.Add(provider);
        }

        public static IEnumerable<PropertyRule> GetRules(PropertyDescriptor property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            // Deferred: the providers are queried when the result is enumerated, not when GetRules
            // returns.
            return providers.SelectMany(rp => rp.GetRules(property));
        }

        #endregion

        #region Nested Types

        private sealed class DataAnnotationsRuleProvider : IRuleProvider
        {
            IEnumerable<PropertyRule> IRuleProvider.GetRules(PropertyDescriptor property)
            {
                return property.Attributes.OfType<ValidationAttribute>().Select(va => new PropertyRule(va));
            }
        }

        private sealed class LinqToSqlRuleProvider : IRuleProvider
        {
            private static readonly PropertyRule[] empty = new PropertyRule[0];
            private static readonly Regex getLengthRegex = new Regex(@"\((\d{1,6})\)", RegexOptions.Compiled);

            IEnumerable<PropertyRule> IRuleProvider.GetRules(PropertyDescriptor property)
            {
                // Properties without a LINQ to SQL column mapping contribute no rules, nor does any
                // property when System.Data.Linq can't be loaded.
                var column = columnAttributeType != null ? property.Attributes[columnAttributeType] : null;
                if (column == null)
                    return empty;

                var rules = new List<PropertyRule>();

                if (!(bool)canBeNullProperty.GetValue(column, null))
                    rules.Add(PropertyRule.Required);

                string dbType = (string)dbTypeProperty.GetValue(column, null);
                if (!string.IsNullOrEmpty(dbType))
                {
                    // Example: DbType "NVarChar(50) NOT NULL" matches (50) and gives a
                    // 50-character length rule; "NVarChar(MAX)" or "Decimal(18,2)" don't match and
                    // add none. The six-digit cap keeps int.Parse within range.
                    var m = getLengthRegex.Match(dbType);
                    // Only a string property takes the length as a string length.
                    if (m.Success && property.PropertyType == typeof(string))
                        rules.Add(new PropertyRule(new StringLengthAttribute(int.Parse(m.Groups[1].Value))));
                }

                return rules;
            }

            /// <summary>
            /// Type.GetType returns null when the type can't be resolved, which leaves the two
            /// property lookups below null too. Static fields initialize in textual order, so this
            /// one must stay above them.
            /// </summary>
            private static readonly Type columnAttributeType = Type.GetType("System.Data.Linq.Mapping.ColumnAttribute, System.Data.Linq, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            private static readonly PropertyInfo canBeNullProperty = columnAttributeType?.GetProperty("CanBeNull");
            private static readonly PropertyInfo dbTypeProperty = columnAttributeType?.GetProperty("DbType");
        }
        #endregion
    }
}
