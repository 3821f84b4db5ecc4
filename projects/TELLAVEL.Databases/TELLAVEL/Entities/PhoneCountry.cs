/*
 * Describes a country's phone numbering: a calling code and trunk prefix, then a list of Digit
 * entries sorted by SortIndex, each with its own rules. A rule bounds a character range from
 * Minimum to Maximum and carries a prefix string for each bound. Digits point back to their
 * country, and rules point back to their digit through an IdValue.
 */
using System.Collections.Generic;
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {
    public class PhoneCountry : AuditedNamedItemBase {

        public string CallingCode { get; set; } = null;
        public string TrunkPrefix { get; set; } = null;

        public IList<Digit> Digits { get; set; }

        public class Digit : AuditedItemWithIdBase, ISortedObject {
            public PhoneCountry PhoneCountry { get; set; } = null;
            public string PrefixLabel { get; set; } = null;
            public int SortIndex { get; set; }

            public IList<Rule> Rules { get; set; }

            public class Rule : AuditedItemWithIdBase {
                public IdValue<int, Digit> Digit { get; set; } = null;
                public char Minimum { get; set; }
                public char Maximum { get; set; }
                public string PrefixedByMinimum { get; set; } = null;
                public string PrefixedByMaximum { get; set; } = null;
            }
        }

    }

}
