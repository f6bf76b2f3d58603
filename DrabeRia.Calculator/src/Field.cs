/*
 * Describes one calculable field: its identity, owning table name, date and time formats, an
 * optional override flag, a bag of extra properties and a DefaultValueOnError string that starts
 * out empty.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Calculator
{
    public class Field : ICalculable
    {
        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        private string _formula;
        public String Formula
        {
            get {
                // An empty formula reads back as null, so callers need only a null check.
                if (!String.IsNullOrEmpty(_formula))
                {
                    return _formula;
                }
                return null;
            }
            set
            {
                _formula = value;
            }
        }

        public Guid Id { get; set; }

        public string DefaultValueOnError { get; set; } = String.Empty;

        public string Name { get; set; }

        public String ParentTableName { get; set; }

        public bool? AllowOverride { get; set; }
        public String DateFormat { get; set; }

        public String TimeFormat { get; set; }
    }
}
