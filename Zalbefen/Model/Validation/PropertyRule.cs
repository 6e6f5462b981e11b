/*
 * Pairs a validation predicate with a function that builds an error message from a property name.
 * A rule comes from a predicate with a message function, from a bare predicate wrapped in a
 * private ValidationAttribute, or from an existing ValidationAttribute whose IsValid and
 * FormatErrorMessage are used. GetErrorMessage appends the message to a shared StringBuilder only
 * when the value fails, so several rules can gather their errors into one text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Zalbefen.Model.Validation
{
    public sealed class PropertyRule
    {
        /// <summary>
        /// Convert.ToString turns null into an empty string, so null, "" and any value whose string
        /// form is empty all fail this rule.
        /// </summary>
        public static readonly PropertyRule NotEmpty = new PropertyRule(v => !string.IsNullOrEmpty(Convert.ToString(v)));
        public static readonly PropertyRule Required = new PropertyRule(new RequiredAttribute());

        private readonly Func<string, string> getErrorMessage;
        private readonly Func<object, bool> validate;

        public PropertyRule(Func<object, bool> validate, Func<string, string> getErrorMessage)
        {
            if (validate == null)
                throw new ArgumentNullException("validate");

            if (getErrorMessage == null)
                throw new ArgumentNullException("getErrorMessage");

            this.validate = validate;
            this.getErrorMessage = getErrorMessage;
        }

        public PropertyRule(Func<object, bool> validate)
            : this(new FuncValidationAttribute(validate))
        {
        }

        public PropertyRule(ValidationAttribute attribute)
        {
            if (attribute == null)
                throw new ArgumentNullException("attribute");

            getErrorMessage = attribute.FormatErrorMessage;
            validate = attribute.IsValid;
        }

        public void GetErrorMessage(object value, string name, StringBuilder errorMessage)
        {
            if (!IsValid(value))
            {
                // A line break goes only between messages, so the first error has no leading
                // newline.
                if (errorMessage.Length > 0)
                    errorMessage.AppendLine();

                errorMessage.Append(getErrorMessage(name));
            }
        }

        public bool IsValid(object value)
        {
            return validate(value);
        }

        private sealed class FuncValidationAttribute : ValidationAttribute
        {
            private readonly Func<object, bool> validate;

            public FuncValidationAttribute(Func<object, bool> validate)
            {
                if (validate == null)
                    throw new ArgumentNullException("validate");

                this.validate = validate;
            }

            public override bool IsValid(object value)
            {
                return validate(value);
            }
        }
    }
}
