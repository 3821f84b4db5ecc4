/*
 * Works out which member paths of serialized data an expression reads, as string arrays in which
 * "Item" marks a collection element and "_Type" marks a GetType call. Calculate gathers the
 * GetType and iterated-collection nodes once, then hands each property node to
 * Calculate_Recursive. That method ends the path at a data entry, or else asks the
 * lambda-variable, collection and switch branches. Each branch finds the property feeding the node
 * where the path stopped, recurses on it and puts that property's paths in front of its own.
 * Calculate_CheckGetType finishes every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Comparers;
using MisaZo.Types.Expression;

namespace MisaZo.Expressions
{
    public class SerializationPropertyPathCalculator
    {
        /// <summary>
        /// Lazy iterator: nothing is evaluated until enumeration, and each enumeration repeats the
        /// search from scratch.
        /// </summary>
        public IEnumerable<string[]> Calculate(IExpression expression)
        {
            var expressionRecursiveSelector = new ExpressionRecursiveSelector();
            var propertyPathCalculator = new PropertyPathCalculator();

            var getTypeExpressions = expressionRecursiveSelector.EnumerateRecursively<GetType>(expression).ToList();
            // A GetType applied directly to a data entry needs the root's own type, hence the
            // one-element path ["_Type"] yielded before any property path.
            if (getTypeExpressions.Any(gte => gte.Operand is IDataEntry))
            {
                yield return new[] { "_Type" };
            }
            
            // Materialized once so every recursive call shares the same list for variable lookups
            // and reference checks.
            var collectionExpressions = expressionRecursiveSelector.EnumerateRecursively<IIteratedCollection>(expression).ToList();

            // Drops, by reference, every property found in the source of a collection whose source
            // is not itself one of the collected collections, that is, the base of each chain.
            // Such a property, like the list behind a Where, can be reached instead through the
            // lambda-variable branch, which puts its path in front and adds "Item".
            var propertyExpressions = expressionRecursiveSelector
                .EnumerateRecursively<IProperty>(expression)
                .Except(collectionExpressions.Where(ce => !(ce.Source is IIteratedCollection c) || !collectionExpressions.Contains(c, new ReferenceEqualityComparer<IIteratedCollection>())).SelectMany(ce => expressionRecursiveSelector.EnumerateRecursively<IProperty>(ce.Source)), new ReferenceEqualityComparer<IProperty>());
            foreach (var propertyExpression in propertyExpressions)
            {
                foreach (var x in Calculate_Recursive(propertyPathCalculator, expressionRecursiveSelector, getTypeExpressions, collectionExpressions, propertyExpression))
                    yield return x;
            }
        }

        /// <summary>
        /// Resolves one property node into full paths. If the property chain ends at a data entry,
        /// that path is final and the other branches are skipped; otherwise the lambda-variable,
        /// collection and switch branches run in that order, and each yields nothing when the chain
        /// does not end at its kind of node.
        /// </summary>
        private IEnumerable<string[]> Calculate_Recursive(PropertyPathCalculator propertyPathCalculator,
            ExpressionRecursiveSelector expressionRecursiveSelector, List<GetType> getTypeExpressions,
            List<IIteratedCollection> collectionExpressions, IProperty propertyExpression)
        {
            var dataEntryAndPath = propertyPathCalculator.Calculate<IDataEntry>(propertyExpression);
            if (dataEntryAndPath != null)
            {
                yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, dataEntryAndPath.Path);
                yield break;
            }
            
            foreach (var x in Calculate_Recursive_LambdaVariable(propertyPathCalculator, expressionRecursiveSelector, getTypeExpressions, collectionExpressions, propertyExpression))
                yield return x;
            
            foreach (var x in Calculate_Recursive_Collection(propertyPathCalculator, expressionRecursiveSelector, getTypeExpressions, collectionExpressions, propertyExpression))
                yield return x;
            
            foreach (var x in Calculate_Recursive_Switch(propertyPathCalculator, expressionRecursiveSelector, getTypeExpressions, collectionExpressions, propertyExpression))
                yield return x;
        }

        /// <summary>
        /// Handles a property chain ending at a lambda variable. It finds the collection that
        /// declares the variable, walks down that collection's source to the property that supplies
        /// its elements, and joins that property's own paths with "Item" and the variable's path.
        /// </summary>
        private IEnumerable<string[]> Calculate_Recursive_LambdaVariable(PropertyPathCalculator propertyPathCalculator,
            ExpressionRecursiveSelector expressionRecursiveSelector, List<GetType> getTypeExpressions,
            List<IIteratedCollection> collectionExpressions, IProperty propertyExpression)
        {
            var lambdaVariableAndPath = propertyPathCalculator.Calculate<LambdaVariable>(propertyExpression);
            if (lambdaVariableAndPath == null) yield break;
            
            // The declaring collection must both use the variable's name and contain this exact
            // property node outside its source; when several match, Reverse().First() takes the
            // last in enumeration order, and First throws InvalidOperationException when none
            // match.
            var collectionExpression = collectionExpressions
                .Where(ce => ce.VariableName == lambdaVariableAndPath.Terminator.Name &&
                             expressionRecursiveSelector.EnumerateRecursively<IProperty>(ce).Except(expressionRecursiveSelector.EnumerateRecursively<IProperty>(ce.Source),
                                 new ReferenceEqualityComparer<IProperty>()).Contains<IProperty>(propertyExpression,
                                 new ReferenceEqualityComparer<IProperty>())).Reverse().First();
            IExpression collectionSourceExpression = collectionExpression.Source;
            
            IProperty collectionSourcePropertyExpression;
            // Peels wrappers off the source until a supplying property is found; a SelectMany
            // supplies the last property inside its selector, or is passed through to its own
            // source when its selector has none.
            while (true)
            {
                if (collectionSourceExpression is IIteratedCollection iteratedCollection)
                {
                    if (iteratedCollection is ISelectMany selectMany)
                    {
                        collectionSourcePropertyExpression = expressionRecursiveSelector.EnumerateRecursively<IProperty>(selectMany.Selector)
                            .LastOrDefault();
                        if (collectionSourcePropertyExpression != null) break;
                    }
                    collectionSourceExpression = iteratedCollection.Source;
                }
                else if (collectionSourceExpression is IProperty property)
                {
                    collectionSourcePropertyExpression = property;
                    break;
                }
                else if (collectionSourceExpression is ICastImplicit castImplicit)
                {
                    collectionSourceExpression = castImplicit.Operand;
                }
                else if (collectionSourceExpression is INewArray newArray)
                {
                    // Each array element is a separate source: after removing implicit casts it
                    // must be a property, and its paths are joined to the variable path with no
                    // "Item", since each element is that operand's value itself.
                    foreach (var newArrayOperand in newArray.Operands)
                    {
                        var operandExpression = newArrayOperand;
                        while (operandExpression is ICastImplicit operandCastImplicit)
                            operandExpression = operandCastImplicit.Operand;

                        collectionSourcePropertyExpression = operandExpression as IProperty;
                        if (collectionSourcePropertyExpression == null) throw new NotSupportedException();

                        foreach (var operandPropertyPath in Calculate_Recursive(propertyPathCalculator,
                            expressionRecursiveSelector, getTypeExpressions, collectionExpressions, collectionSourcePropertyExpression))
                        {
                            var fullPath = operandPropertyPath.Concat(lambdaVariableAndPath.Path);
                            yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, fullPath);
                        }
                    }
                    yield break;
                }
                else if (collectionSourceExpression is IDataEntry)
                {
                    yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, lambdaVariableAndPath.Path);
                    yield break;
                }
                else if (collectionSourceExpression is ICollectionConcat collectionConcat)
                {
                    collectionSourcePropertyExpression = expressionRecursiveSelector.EnumerateRecursively<IProperty>(collectionConcat.Collection)
                        .LastOrDefault();
                    if (collectionSourcePropertyExpression != null)
                    {
                        foreach (var concatPropertyPath in Calculate_Recursive(propertyPathCalculator,
                            expressionRecursiveSelector, getTypeExpressions, collectionExpressions, collectionSourcePropertyExpression))
                        {
                            var fullPath = concatPropertyPath.Concat(new[] { "Item" }).Concat(lambdaVariableAndPath.Path);
                            yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, fullPath);
                        }
                    }
                    collectionSourceExpression = collectionConcat.Source;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }

            // Example: if the source property resolves to ["Orders"] and the variable path is
            // ["Name"], the result is ["Orders", "Item", "Name"].
            foreach (var collectionSourcePropertyPath in Calculate_Recursive(propertyPathCalculator,
                expressionRecursiveSelector, getTypeExpressions, collectionExpressions, collectionSourcePropertyExpression))
            {
                var fullPath = collectionSourcePropertyPath.Concat(new[] { "Item" }).Concat(lambdaVariableAndPath.Path);
                yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, fullPath);
            }
        }

        /// <summary>
        /// Same walk as the lambda-variable branch, for a chain ending at a collection node; only
        /// iterated collections, properties and implicit casts may appear in its source, and any
        /// other node throws NotSupportedException.
        /// </summary>
        private IEnumerable<string[]> Calculate_Recursive_Collection(PropertyPathCalculator propertyPathCalculator,
            ExpressionRecursiveSelector expressionRecursiveSelector, List<GetType> getTypeExpressions,
            List<IIteratedCollection> collectionExpressions, IProperty propertyExpression)
        {
            var collectionAndPath = propertyPathCalculator.Calculate<ICollection>(propertyExpression);
            if (collectionAndPath == null) yield break;
            
            IExpression collectionSourceExpression = collectionAndPath.Terminator.Source;
            IProperty collectionSourcePropertyExpression;
            while (true)
            {
                if (collectionSourceExpression is IIteratedCollection iteratedCollection)
                {
                    if (iteratedCollection is ISelectMany selectMany)
                    {
                        collectionSourcePropertyExpression = expressionRecursiveSelector.EnumerateRecursively<IProperty>(selectMany.Selector)
                            .LastOrDefault();
                        if (collectionSourcePropertyExpression != null) break;
                    }
                    collectionSourceExpression = iteratedCollection.Source;
                }
                else if (collectionSourceExpression is IProperty property)
                {
                    collectionSourcePropertyExpression = property;
                    break;
                }
                else if (collectionSourceExpression is ICastImplicit castImplicit)
                {
                    collectionSourceExpression = castImplicit.Operand;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }

            foreach (var collectionSourcePropertyPath in Calculate_Recursive(propertyPathCalculator,
                expressionRecursiveSelector, getTypeExpressions, collectionExpressions, collectionSourcePropertyExpression))
            {
                var fullPath = collectionSourcePropertyPath.Concat(new[] { "Item" }).Concat(collectionAndPath.Path);
                yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, fullPath);
            }
        }

        /// <summary>
        /// Resolves a chain ending at a switch by following every case statement and the default.
        /// Each contributes the paths of its first property, joined to the switch path without
        /// "Item"; null or property-free statements are skipped.
        /// </summary>
        private IEnumerable<string[]> Calculate_Recursive_Switch(PropertyPathCalculator propertyPathCalculator,
            ExpressionRecursiveSelector expressionRecursiveSelector, List<GetType> getTypeExpressions,
            List<IIteratedCollection> collectionExpressions, IProperty propertyExpression)
        {
            var switchAndPath = propertyPathCalculator.Calculate<ISwitch>(propertyExpression);
            if (switchAndPath != null)
            {
                var statements = switchAndPath.Terminator.Cases.Select(c => c.Statement)
                    .Concat(new[] { switchAndPath.Terminator.Default });
                foreach (var statement in statements)
                {
                    if (statement == null) continue;
                    var statementPropertyExpression = expressionRecursiveSelector.EnumerateRecursively<IProperty>(statement).FirstOrDefault();
                    if (statementPropertyExpression == null) continue;
                    
                    foreach (var statementPropertyPath in Calculate_Recursive(propertyPathCalculator,
                        expressionRecursiveSelector, getTypeExpressions, collectionExpressions, statementPropertyExpression))
                    {
                        var fullPath = statementPropertyPath.Concat(switchAndPath.Path);
                        yield return Calculate_CheckGetType(getTypeExpressions, propertyExpression, fullPath);
                    }
                }
            }
        }

        /// <summary>
        /// Appends "_Type" when some GetType applies to this exact node, compared by reference,
        /// then materializes the lazy path; for example ["Orders", "Item"] becomes ["Orders",
        /// "Item", "_Type"]. The check uses the property the path was requested for, not the ones
        /// reached by recursion.
        /// </summary>
        private string[] Calculate_CheckGetType(List<GetType> getTypeExpressions, IProperty propertyExpression,
            IEnumerable<string> path)
        {
            if (getTypeExpressions.Any(gte => gte.Operand == propertyExpression))
            {
                path = path.Concat(new[] { "_Type" });
                return path.ToArray();
            }
            else
            {
                return path.ToArray();
            }
        }
    }
}
