/*
 * Checks one property of an entity against the rules RuleProvider yields for that property. The
 * list is built on first access to Rules and then kept, so providers added afterwards don't reach
 * this validator. GetErrorMessage lets every rule add its text for the current value, while
 * IsValid stops at the first failing rule and returns true when there are none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;

namespace Zalbefen.Model.Validation
{
    public sealed class PropertyValidator<TEntity>
        where TEntity : class
    {
        #region Fields

        private readonly PropertyDescriptor property;
        private readonly Lazy<List<PropertyRule>> _Rules;

        #endregion

        #region Constructors

        internal PropertyValidator(PropertyDescriptor property)
        {
            this.property = property;

            _Rules = new Lazy<List<PropertyRule>>(() => new List<PropertyRule>(RuleProvider.GetRules(this.property)));
        }

        #endregion

        #region Properties

        public List<PropertyRule> Rules
        {
            get
            {
                return _Rules.Value;
            }
        }

        #endregion


        public void GetErrorMessage(TEntity entity, StringBuilder errorMessage)
        {
            var value = property.GetValue(entity);
            foreach (var r in Rules)
                r.GetErrorMessage(value, property.Name, errorMessage);
        }

        public bool IsValid(TEntity entity)
        {
            var value = property.GetValue(entity);
            return Rules.All(r => r.IsValid(value));
        }
    }
}
