/*
 * Provides immutable tuples of two, three and four items, plus static Create helpers that infer
 * the type arguments. Each larger tuple derives from the next smaller one. Its ToString, Equals
 * and GetHashCode call the base version for the earlier items and then handle their own last item.
 * Items are compared pairwise with object.Equals, so a null item equals only another null.
 */
using System;

namespace System {
    public static class Tuple {
        /// <summary>
        /// Create infers the type arguments from its arguments, so Tuple.Create(1, "x") yields a
        /// Tuple&lt;int, string&gt; without naming the types.
        /// </summary>
        public static Tuple<A, B> Create<A, B>(A item1, B item2) {
            return new Tuple<A, B>(item1, item2);
        }

        public static Tuple<A, B, C> Create<A, B, C>(A item1, B item2, C item3) {
            return new Tuple<A, B, C>(item1, item2, item3);
        }

        public static Tuple<A, B, C, D> Create<A, B, C, D>(A item1, B item2, C item3, D item4) {
            return new Tuple<A, B, C, D>(item1, item2, item3, item4);
        }
    }

    [Serializable]
    public class Tuple<A, B> {
        /// <summary>
        /// Both fields are set only in the constructor and have no setters, so a tuple's items are
        /// fixed once it is built.
        /// </summary>
        A _item1;
        B _item2;

        public Tuple(A item1, B item2) {
            _item1 = item1;
            _item2 = item2;
        }

        public A Item1 {
            get { return _item1; }
        }

        public B Item2 {
            get { return _item2; }
        }

        /// <summary>
        /// Items are joined by ", ", so Tuple.Create(1, 2) gives "1, 2"; the larger tuples append
        /// their extra items in the same way.
        /// </summary>
        public override string ToString() {
            return Item1.ToString() + ", " + Item2.ToString();
        }

        public override bool Equals(object obj) {
            if (obj is Tuple<A, B>)
                return object.Equals(_item1, ((Tuple<A, B>)obj)._item1) && object.Equals(_item2, ((Tuple<A, B>)obj)._item2);
            else return false;
        }

        /// <summary>
        /// The typed overload skips the type test and returns false for a null argument.
        /// </summary>
        public bool Equals(Tuple<A, B> that) {
            if (that == null) return false;
            else return object.Equals(_item1, that._item1) && object.Equals(_item2, that._item2);
        }

        /// <summary>
        /// A null item contributes 0. Because the item hashes are combined with XOR, equal tuples
        /// hash alike, and swapping two items of the same type gives the same hash.
        /// </summary>
        public override int GetHashCode() {
            return (int)234325984
                ^ (_item1 == null ? 0 : _item1.GetHashCode())
                ^ (_item2 == null ? 0 : _item2.GetHashCode());
        }
    }

    [Serializable]
    public class Tuple<A, B, C> : Tuple<A,B> {
        C _item3;

        /// <summary>
        /// The base constructor stores the first two items before this constructor stores the
        /// third.
        /// </summary>
        public Tuple(A item1, B item2, C item3) : base(item1,item2) {
            _item3 = item3;
        }

        public C Item3 {
            get { return _item3; }
        }

        public override string ToString() {
            return base.ToString() + ", " + Item3.ToString();
        }

        /// <summary>
        /// The argument is cast down to Tuple&lt;A,B&gt; so the base typed Equals compares the
        /// first two items; only then is the third compared.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is Tuple<A, B, C>)
                return base.Equals((Tuple<A,B>)((Tuple<A, B, C>)obj)) && object.Equals(_item3, ((Tuple<A, B, C>)obj)._item3);
            else return false;
        }

        public bool Equals(Tuple<A, B, C> that) {
            if (that == null) return false;
            else return base.Equals((Tuple<A, B>)that) && object.Equals(_item3, that._item3);
        }

        /// <summary>
        /// The base hash already contains the constant, so XORing it in again cancels it, leaving
        /// the XOR of the three item hashes.
        /// </summary>
        public override int GetHashCode() {
            return (int)234325984
                ^ base.GetHashCode()
                ^ _item3.GetHashCode();
        }
    }

    [Serializable]
    public class Tuple<A, B, C, D> : Tuple<A,B,C> {
        D _item4;

        public Tuple(A item1, B item2, C item3, D item4) : base(item1,item2,item3) {
            _item4 = item4;
        }

        public D Item4 {
            get { return _item4; }
        }

        public override string ToString() {
            return base.ToString() + ", " + Item4.ToString();
        }

        public override bool Equals(object obj) {
            if (obj is Tuple<A, B, C, D>)
                return base.Equals((Tuple<A, B, C>)((Tuple<A, B, C, D>)obj)) && object.Equals(_item4, ((Tuple<A, B, C, D>)obj)._item4);
            else return false;
        }

        public bool Equals(Tuple<A, B, C, D> that) {
            if (that == null) return false;
            else return base.Equals((Tuple<A, B, C>)that) && object.Equals(_item4, that._item4);
        }

        /// <summary>
        /// The three-item base hash has no constant left in it, so the constant re-enters here
        /// alongside the fourth item's hash.
        /// </summary>
        public override int GetHashCode() {
            return (int)234325984
                ^ base.GetHashCode()
                ^ _item4.GetHashCode();
        }
    }
}
