/*
 * Checks the property validator and the editable wrapper against small model classes. The tests
 * expect the validator to gather rules from a property's DataAnnotations and LINQ to SQL Column
 * attributes. Customer therefore has one property per case: a regex with a minimum length, a
 * non-null column with a length cap, no attributes, and a one-character column. The wrapper tests
 * expect edits to stay in the wrapper until EndEdit, and a wrapped IEditableObject to handle
 * begin, cancel and end itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using System.Text;
using Zalbefen.Model;
using Zalbefen.Model.Validation;

namespace Zalbefen.Tests
{
    public class Customer
    {
        [MinLength(3), RegularExpression("[a-z]*")]
        public string Name { get; set; }

        [Column(CanBeNull = false, DbType = "NVarChar(3) NOT NULL")]
        public string Code { get; set; }

        public int Age { get; set; }

        [Column(DbType = "NChar(1)")]
        public char Grade { get; set; }

        /// <summary>
        /// Always returns null; the wrapper property count below expects this indexer not to be
        /// among the four listed properties.
        /// </summary>
        public string this[string column] { get { return null; } }
    }

    public class EditableCustomer : IEditableObject
    {
        /// <summary>
        /// Holds Name as it was at BeginEdit; calling CancelEdit without an earlier BeginEdit sets
        /// Name to null.
        /// </summary>
        private string saved;

        public string Name { get; set; }

        public void BeginEdit() { saved = Name; }
        public void CancelEdit() { Name = saved; }
        public void EndEdit() { }
    }

    public class ValidationTests
    {
        private static PropertyValidator<Customer> Validator(string property)
        {
            // Builds a validator from the component-model descriptor of the named Customer
            // property; an unknown name gives a null descriptor.
            return new PropertyValidator<Customer>(TypeDescriptor.GetProperties(typeof(Customer))[property]);
        }

        [Fact]
        public void DataAnnotationRulesReportEveryFailureOnItsOwnLine()
        {
            var validator = Validator("Name");
            var message = new StringBuilder();

            // "A1" breaks both rules: two characters is under the minimum of three, and "A" and
            // "1" fall outside [a-z].
            validator.GetErrorMessage(new Customer { Name = "A1" }, message);

            Assert.False(validator.IsValid(new Customer { Name = "A1" }));
            Assert.True(validator.IsValid(new Customer { Name = "abc" }));
            // Two parts means exactly one newline, so the two messages are joined with no trailing
            // line break.
            Assert.Equal(2, message.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void LinqToSqlColumnsRequireAValueAndLimitItsLength()
        {
            var validator = Validator("Code");

            // CanBeNull = false rejects null and NVarChar(3) caps the length at three, so "ABCD"
            // fails while "ABC" passes.
            Assert.False(validator.IsValid(new Customer { Code = null }));
            Assert.False(validator.IsValid(new Customer { Code = "ABCD" }));
            Assert.True(validator.IsValid(new Customer { Code = "ABC" }));
            // A property without attributes gets no rules.
            Assert.Empty(Validator("Age").Rules);
            // NChar(1) on a char property accepts a single character.
            Assert.True(Validator("Grade").IsValid(new Customer { Grade = 'A' }));
        }

        [Fact]
        public void TheEditableWrapperHoldsEditsUntilEndEdit()
        {
            var customer = new Customer { Name = "old" };
            // The wrapper's runtime type exposes Name, so the test reads and writes it by
            // reflection.
            var wrapper = SmartEditableObject.CreateWrapper(customer);
            var name = wrapper.GetType().GetProperty("Name");

            // No BeginEdit call is made first, yet the write is expected to stay in the wrapper
            // and leave customer unchanged.
            name.SetValue(wrapper, "new", null);
            Assert.Equal("old", customer.Name);
            Assert.Equal("new", name.GetValue(wrapper, null));

            // Cancelling discards the pending "new", so reads return the customer's "old".
            wrapper.CancelEdit();
            Assert.Equal("old", name.GetValue(wrapper, null));

            name.SetValue(wrapper, "newer", null);
            // EndEdit copies the pending value onto customer.
            wrapper.EndEdit();
            Assert.Equal("newer", customer.Name);

            var list = new List<SmartEditableObject> { wrapper };
            Assert.True(list.Remove(wrapper));
            // Count forces GetValue on every descriptor. Four matches Customer's Name, Code, Age
            // and Grade, with the indexer left out.
            Assert.Equal(4, TypeDescriptor.GetProperties(wrapper).Cast<PropertyDescriptor>().Select(p => p.GetValue(wrapper)).Count());
        }

        [Fact]
        public void AWrappedEditableObjectTakesTheEditsItself()
        {
            var customer = new EditableCustomer { Name = "old" };
            var wrapper = SmartEditableObject.CreateWrapper(customer);
            var name = wrapper.GetType().GetProperty("Name");

            // The wrapper is expected to pass BeginEdit, EndEdit and CancelEdit on to
            // EditableCustomer.
            wrapper.BeginEdit();
            name.SetValue(wrapper, "new", null);
            wrapper.EndEdit();
            Assert.Equal("new", customer.Name);

            wrapper.BeginEdit();
            name.SetValue(wrapper, "newer", null);
            wrapper.CancelEdit();
            // EditableCustomer's own CancelEdit restored the Name saved at the second BeginEdit.
            Assert.Equal("new", name.GetValue(wrapper, null));
        }
    }
}
