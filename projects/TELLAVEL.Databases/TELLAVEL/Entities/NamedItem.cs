/*
 * Adds a Name to an identified item and uses it as the display text.
 */
using System;
using System.Runtime.Serialization;
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {

    [DataContractAttribute, Serializable]
    public class NamedItem<I> : ItemWithId<I>, INamedObject where I : struct {

        public NamedItem() { }
        public NamedItem(NamedItem<I> source) : base(source) {
            Name = source.Name;
        }

        [DataMemberAttribute]
        public string Name { get; set; }

        public override string ToString() {
            // A null or empty name falls back to the Id, so an unnamed item with Id 7 prints "7".
            if (string.IsNullOrEmpty(Name)) return base.ToString();
            else return Name;
        }

    }

}
