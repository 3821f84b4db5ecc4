/*
 * Compares two object graphs deeply, either stopping at the first difference or collecting every
 * difference along with its path. Compare_Recursive first lets a CompareObjectNeeded handler
 * decide. It then guards against cycles, checks nulls, references and types, and hands
 * dictionaries, collections and plain objects to helpers that recurse back into it. In collecting
 * mode a shared path list works as a stack: each level pushes a segment, overwrites it for each
 * key, index or property, and pops it on the way out. In yes/no mode the result list is null, so
 * ReportDifference throws and Compare catches the exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using MisaZo.Comparers;
using MisaZo.Events;

namespace MisaZo.Types
{
    public class ObjectComparer<T>
    {
        public ObjectComparer()
        {
            IgnoredProperties = new List<PropertyInfo>();
        }

        public IList<PropertyInfo> IgnoredProperties { get; set; }

        public event EventHandler<ParameterNeedValueEventArgs<PropertyInfo, bool>> PropertyIgnoreNeeded;

        /// <summary>
        /// Any exception, not only the difference exception, makes the result false.
        /// </summary>
        public bool Compare(T first, T second)
        {
            try
            {
                HashSet<object> processed = NewProcessedSet();
                Compare_Recursive(processed, null, null, first, second);
                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Returns one entry per difference found; an empty result means the graphs matched.
        /// </summary>
        public IEnumerable<ObjectComparisonDifference> CompareComplete(T first, T second)
        {
            HashSet<object> processed = NewProcessedSet();
            List<ObjectComparisonDifference> comparisonResults = new List<ObjectComparisonDifference>();
            List<string> path = new List<string>();
            Compare_Recursive(processed, comparisonResults, path, first, second);
            return comparisonResults;
        }
        // Objects already compared, as (left, right) pairs of references: a left object met again beside another right one is compared again
        private static HashSet<object> NewProcessedSet() => new HashSet<object>(new DelegateEqualityComparer<object>((x, y) => ((Tuple<object, object>)x).Item1 == ((Tuple<object, object>)y).Item1 && ((Tuple<object, object>)x).Item2 == ((Tuple<object, object>)y).Item2, x => ((Tuple<object, object>)x).Item1.GetHashCode()));
        private void Compare_Recursive(HashSet<object> processed, List<ObjectComparisonDifference> res, List<string> path, object first, object second)
        {
            // Given to CompareObjectNeeded handlers so they can compare sub-values under a named
            // path segment, using the same processed set and result list.
            void CompareObject(object left, object right, string propName)
            {
                path?.Add(propName);
                Compare_Recursive(processed, res, path, left, right);
                path?.RemoveLastItem();
            }

            var e = new CompareObjectNeededEventArgs(first, second, CompareObject);
            CompareObjectNeeded?.Invoke(this, e);
            // A handler that sets Handled decides the pair on its own; a Value of false reports it
            // as one difference at the current path.
            if (e.Handled)
            {
                if (!e.Value)
                    ReportDifference(res, path, first, second);
                return;
            }


            // Only reference-type left values are recorded, so a cycle returns at the second visit
            // of the same pair instead of recursing forever.
            if (first != null && first.GetType().IsClass)
            {
                var pair = Tuple.Create(first, second);
                if (processed.Contains(pair))
                    return;
                processed.Add(pair);
            }

            // Exactly one null side is a difference; two nulls or the same reference pass the next
            // check. Boxed value types are different references, so equal numbers go on to the
            // Equals case.
            if (first == null ^ second == null)
            {
                ReportDifference(res, path, first, second);
            }
            else if (first == second)
            {
            }
            else if (first.GetType() != second.GetType())
            {
                ReportDifference(res, path, first, second);
            }
            else switch (first)
                {
                    case IDictionary _:
                        Compare_Dictionary(processed, res, path, (IDictionary)first, (IDictionary)second);
                        break;
                    // Strings are IEnumerable of char, so they are kept out of the collection
                    // case.
                    case IEnumerable _ when !(first is string):
                        Compare_Collection(processed, res, path, (IEnumerable)first, (IEnumerable)second);
                        break;
                    case object _ when first.GetType().IsBuiltin() || first is IPAddress || first is System.Data.SqlTypes.SqlBinary:
                        if (!object.Equals(first, second)) ReportDifference(res, path, first, second);
                        break;

                    // Streams are compared by length only; their content is never read.
                    case Stream _:
                        var firstStream = (Stream)first;
                        var secondStream = second as Stream;
                        if (secondStream == null || firstStream.Length != secondStream.Length)
                            ReportDifference(res, path, first, second);
                        break;
                    default:
                        Compare_Object(processed, res, path, first, second);
                        break;
                }
        }

        private void Compare_Dictionary(HashSet<object> processed, List<ObjectComparisonDifference> res, List<string> path, IDictionary first, IDictionary second)
        {
            // A placeholder segment is pushed once and overwritten with each key's text.
            path?.Add(null);

            foreach (DictionaryEntry kvp in first)
            {
                if (path != null)
                    path[path.Count - 1] = kvp.Key.ToString();
                if (second.Contains(kvp.Key))
                {
                    object value2 = second[kvp.Key];
                    Compare_Recursive(processed, res, path, kvp.Value, value2);
                }
                else
                {
                    // Keys only in the first dictionary are reported with a null right value; the
                    // second loop reports keys only in the second with a null left value.
                    ReportDifference(res, path, kvp.Value, null);
                }
            }
            foreach (DictionaryEntry kvp in second)
            {
                if (path != null)
                    path[path.Count - 1] = kvp.Key.ToString();
                if (!first.Contains(kvp.Key))
                {
                    ReportDifference(res, path, null, kvp.Value);
                }
            }

            // pop
            path?.RemoveLastItem();
        }
        /// <summary>
        /// Compares items by position, using the index as the path segment. For [1, 2, 3] against
        /// [1, 2], indexes 0 and 1 are compared, then the missing third item pops the index and
        /// reports both whole collections at the collection's own path.
        /// </summary>
        private void Compare_Collection(HashSet<object> processed, List<ObjectComparisonDifference> res, List<string> path, IEnumerable first, IEnumerable second)
        {
            IEnumerator enumerator1 = first.GetEnumerator();
            IEnumerator enumerator2 = second.GetEnumerator();
            path?.Add(null);

            int i = 0;
            while (enumerator1.MoveNext())
            {
                if (!enumerator2.MoveNext())
                {
                    path?.RemoveLastItem();
                    ReportDifference(res, path, first, second);
                    return;
                }

                if (path != null)
                    path[path.Count - 1] = (i++).ToString();
                Compare_Recursive(processed, res, path, enumerator1.Current, enumerator2.Current);
            }
            path?.RemoveLastItem();

            // A longer second collection is reported the same way after the loop.
            if (enumerator2.MoveNext())
            {
                ReportDifference(res, path, first, second);
            }
        }
        private void Compare_Object(HashSet<object> processed, List<ObjectComparisonDifference> res, List<string> path, object first, object second)
        {
            // Both values have the same type here, as checked earlier, so the first value's
            // accessor also reads the second value.
            var firstAccessors = AccessorManager.GetAccessor(first.GetType());

            path?.Add(null);

            foreach (PropertyInfo prop in firstAccessors.GetProperties().Values)
            {
                bool ignore;
                // The property is skipped when a PropertyIgnoreNeeded answer is obtained and is
                // true, or when it is listed in IgnoredProperties.
                if (false |
                    PropertyIgnoreNeeded.TryAcquireValue(prop, out ignore) && ignore
                    )
                    continue;

                if (IgnoredProperties.Contains(prop))
                    continue;

                object firstValue = firstAccessors.GetValue(first, prop.Name);
                object secondValue = firstAccessors.GetValue(second, prop.Name);
                if (path != null)
                    path[path.Count - 1] = prop.Name;
                Compare_Recursive(processed, res, path, firstValue, secondValue);
            }

            // pop
            path?.RemoveLastItem();
        }

        private void ReportDifference(List<ObjectComparisonDifference> res, List<string> path, object leftValue, object rightValue)
        {
            // A null list means yes/no mode, so the first difference ends the whole walk by
            // throwing.
            if (res == null)
            {
                throw new Exceptions.ObjectDifferentException();
            }
            // The path is copied so that later pushes and pops do not change this record.
            res.Add(new ObjectComparisonDifference(path.ToArray(), leftValue, rightValue));
        }

        public event EventHandler<CompareObjectNeededEventArgs> CompareObjectNeeded;
        public class CompareObjectNeededEventArgs : NeedValueEventArgs<bool>
        {
            public CompareObjectNeededEventArgs(object first, object second, CompareObjectDelegate compareObject)
            {
                First = first;
                Second = second;
                CompareObject = compareObject;
            }
            public object First { get; }
            public object Second { get; }
            public CompareObjectDelegate CompareObject { get; }
        }
        public delegate void CompareObjectDelegate(object first, object second, string propertyName);
    }
    public class ObjectComparisonDifference
    {
        public ObjectComparisonDifference(IEnumerable<string> path, object leftValue, object rightValue)
        {
            Path = path;
            LeftValue = leftValue;
            RightValue = rightValue;
        }

        public IEnumerable<string> Path { get; private set; }
        public object LeftValue { get; private set; }
        public object RightValue { get; private set; }
        /// <summary>
        /// Null values print as "(null)".
        /// </summary>
        public override string ToString() => Path.ToDelimitedString(".") + ": " + (LeftValue ?? "(null)") + " != " + (RightValue ?? "(null)");
    }
}
