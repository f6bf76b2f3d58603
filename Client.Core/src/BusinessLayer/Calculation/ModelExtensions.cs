/*
 * Turns a field definition into a calculator Table, copying the id, the name and the columns.
 */
using Client.Core.DataAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using System.Collections.Generic;

namespace Client.Core.BusinessLayer.Calculation
{
    public static class ModelExtensions
    {     
        public static DrabeRia.Calculator.Table ToTable(this DrabeRia.Common.Contracts.Shared.Types.FieldDef field)
        {
            var t = new DrabeRia.Calculator.Table();

            t.Id = field.Id.ToString();            
            t.Name = field.Name.ToString();

            t.Columns = new List<Column>();

            // Copies each column's name, sort order, id as a string and column number, in source
            // order.
            foreach (var c in field.Columns)
            {
                var nc = new Column
                {
                    Name = c.Name,
                    SortOrder = c.SortOrder,
                    Id = c.Id.ToString(),
                    ColumnNumber = c.ColumnNumber
                };

                t.Columns.Add(nc);
            }

            return t;
        }
    }
}
