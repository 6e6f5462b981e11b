/*
 * A Grid whose columns and rows can be written as one string, such as Columns="Auto,*,2*", instead
 * of nested definition elements. Setting Columns or Rows clears the existing definitions and
 * rebuilds them from the parsed lengths, and reading them joins the current lengths with commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Zalbefen.Module.View.Controls {
    public class Grid : System.Windows.Controls.Grid {
        private static readonly GridLengthConverter converter = new GridLengthConverter();

        public string Columns {
            get { return string.Join(",", ColumnDefinitions.Select(cd => cd.Width.ToString())); }
            set {
                ColumnDefinitions.Clear();
                GetLengths(value).Select(length => new ColumnDefinition() { Width = length }).Run(ColumnDefinitions.Add);
            }
        }

        public string Rows {
            get { return string.Join(",", RowDefinitions.Select(rd => rd.Height.ToString())); }
            set {
                RowDefinitions.Clear();
                GetLengths(value).Select(length => new RowDefinition() { Height = length }).Run(RowDefinitions.Add);
            }
        }

        private static IEnumerable<GridLength> GetLengths(string value) {
            // Commas, semicolons and spaces all separate, and empty pieces are dropped, so "Auto,
            // *" gives two lengths; a piece GridLengthConverter cannot parse makes it throw.
            return value.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(lengthPart => (GridLength)converter.ConvertFromString(lengthPart));
        }
    }
}
