/*
 * Describes a table's layout as optional lists of column widths and row heights; either list may
 * be null.
 */
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
    public class TableMetadata
    {
        public List<TableColumn>? Columns { get; set; }
        public List<TableRow>? Rows { get; set; }
    }

    public class TableColumn
    {
        public double Width { get; set; }
    }

    public class TableRow
    {
        public double Height { get; set; }
    }
}
