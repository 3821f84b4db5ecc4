/*
 * Extends a named item with an optional Description and folds it into the display text.
 */
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public class DescribedItem<I> : NamedItem<I>, IDescribedObject where I : struct {

        public DescribedItem() { }
        public DescribedItem(DescribedItem<I> source) : base(source) {
            Description = source.Description;
        }

        public string Description { get; set; }

        public override string ToString() {
            // With Name "Box" and Description "Red" this returns "Box - Red"; with no description
            // it returns just the name, or the Id when the name is empty too.
            if (string.IsNullOrEmpty(Description)) return base.ToString();
            else return base.ToString() + " - " + Description;
        }

    }
}
