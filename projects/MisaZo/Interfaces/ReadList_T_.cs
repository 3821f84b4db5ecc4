/*
 * A read-only list view over an existing IList<T>, adding indexed access and IndexOf on top of
 * ReadCollection<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MisaZo;

namespace MisaZo.Interfaces {
    public class ReadList<T> : ReadCollection<T>, IReadList<T> {
        /// <summary>
        /// A List&lt;T&gt; converts implicitly; the wrapper keeps that same list, so later changes
        /// to it show through.
        /// </summary>
        public static implicit operator ReadList<T>(List<T> source) => new ReadList<T>(source);

        readonly IList<T> _source;

        public ReadList(IList<T> source) : base(source) {
            _source = source;    
        }

        /// <summary>
        /// The new modifier hides the base members, and reads go straight to the source list.
        /// </summary>
        new public T this[int index] {
            get { return _source[index]; }
        } 

        new public int IndexOf(T item) =>_source.IndexOf(item);
        
    }
}
