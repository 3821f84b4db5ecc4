/*
 * Walks a chain of nested property accesses inward through each Object until it reaches an
 * expression of type T, collecting path segments on the way. Each step's segments are inserted at
 * the front, so for a.b.c with a of type T the result reads a, b, c.
 */
namespace MisaZo.Expressions {
    using System.Collections.Generic;
    using Types.Expression;

    public class PropertyPathCalculator {
        public TerminatorAndPropertyPath<T>? Calculate<T>(IProperty propertyExpression)
            where T : IExpression {
            var   path = new List<string>();
            IProperty         property = propertyExpression;
            IExpression?      terminatorSearch;
            ICastImplicit?    terminatorCastSearch;
            T? terminator;

            while ( true ) {
                path.InsertRange( 0, property.Path );
                terminatorSearch     = property.Object;
                // One implicit cast around the inner object is looked through; a cast of a cast is
                // neither T nor a property and ends the search.
                terminatorCastSearch = terminatorSearch as ICastImplicit;
                if ( terminatorCastSearch != null ) {
                    terminatorSearch = terminatorCastSearch.Operand;
                }

                if ( terminatorSearch is T terminatorReal ) {
                    terminator = terminatorReal;
                    break;
                }

                // Anything else, including a null Object, means no T ends the chain, so null is
                // returned.
                if ( terminatorSearch is not IProperty nextProperty ) {
                    return null;
                }

                property = nextProperty;
            }

            return new TerminatorAndPropertyPath<T>( terminator, path );
        }
    }

    public class TerminatorAndPropertyPath<T> {
        public TerminatorAndPropertyPath(T terminator, IEnumerable<string> path) {
            Terminator = terminator;
            Path       = path;
        }

        public T                Terminator { get; }
        public IEnumerable<string> Path       { get; }
    }
}
