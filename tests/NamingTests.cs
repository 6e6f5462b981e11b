/*
 * Checks English pluralizing in both directions. It also checks the convention binding that joins
 * a prefix to a singularized property name to find a related view-model property.
 */
using Zalbefen.Components.Naming;
using Zalbefen.Module.View;

namespace Zalbefen.Tests
{
    public class NamingTests
    {
        public class OrdersViewModel
        {
            public string[] Items { get; set; }

            public string SelectedItem { get; set; }

            public int Quantity { get; set; }

            public int MaxQuantity { get; set; }
        }

        /// <summary>
        /// Each pair is checked both ways: Person goes through the irregular table and Series
        /// through the uncountable list.
        /// </summary>
        [Theory]
        [InlineData("Item", "Items")]
        [InlineData("Category", "Categories")]
        [InlineData("Box", "Boxes")]
        [InlineData("Person", "People")]
        [InlineData("Series", "Series")]
        public void EnglishWordsArePluralizedAndSingularized(string singular, string plural)
        {
            Assert.Equal(plural, EnglishNamingService.Instance.Pluralize(singular));
            Assert.Equal(singular, EnglishNamingService.Instance.Singularize(plural));
        }

        [Fact]
        public void ConventionBindingFindsExtraPropertiesThroughNaming()
        {
            var information = ViewModelInformation.Get(new OrdersViewModel());

            // Items is singularized to Item and then prefixed with Selected.
            Assert.Equal("SelectedItem", information.GetExtraProperty("Selected", "Items").Name);
            // Only the last path segment counts, so Order.Quantity yields MaxQuantity. Min finds
            // no MinQuantity and gives null.
            Assert.Equal("MaxQuantity", information.GetExtraProperty("Max", "Order.Quantity").Name);
            Assert.Null(information.GetExtraProperty("Min", "Quantity"));
        }
    }
}
