/*
 * A tree node that is itself a dictionary from keys to child nodes and also carries its own Value.
 */
using System.Collections.Generic;
using MisaZo.Interfaces;

namespace MisaZo.Types {
    public class Tree<TKey, TValue> : Dictionary<TKey, ITree<TKey, TValue>>, ITree<TKey, TValue> {
        public Tree() {
        }

        public Tree(IEqualityComparer<TKey> keyComparer)
            : base(keyComparer) {
        }

        public TValue Value { get; set; }
    }
}
